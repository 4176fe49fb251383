/*
 * Plain data for the on/off axis settings. Clone copies every field, and the axis uses one
 * binding, which carries no label.
 */
using UnityEngine;

public class AnalogButtonOnOffControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        Hold,
        Toggle
    }

    public ControlType controlType;
    /// <summary>
    /// Readings strictly above this count as pressed.
    /// </summary>
    public float threshold;
    public bool inverted;
    public float smoothingMaster;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        return new AnalogButtonOnOffControlAxis_SerializedConfiguration()
        {
            controlType = this.controlType,
            threshold = this.threshold,
            inverted = this.inverted,
            smoothingMaster = this.smoothingMaster
        };
    }

    /// <summary>
    /// Matches the single provider the on/off axis reads.
    /// </summary>
    public int GetNumberOfDisconnectedBindings()
    {
        return 1;
    }

    public string GetBindingDescription(int binding)
    {
        return "";
    }
}
