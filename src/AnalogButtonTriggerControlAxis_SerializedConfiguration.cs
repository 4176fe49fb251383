/*
 * Holds the analog button trigger axis settings: which edge fires, the threshold a reading must
 * exceed, and the smoothing passed to the input provider. Clone copies each field into a new
 * object. The axis reports one binding, with an empty description.
 */
using UnityEngine;

public class AnalogButtonTriggerControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration {
    public enum ControlType { FireOnPress, FireOnRelease, FireOnBoth }
    public ControlType controlType;
    public float threshold;
    public float smoothingMaster;


    public ILiveControlAxisSerializedConfiguration Clone() {
        AnalogButtonTriggerControlAxis_SerializedConfiguration clone = new AnalogButtonTriggerControlAxis_SerializedConfiguration();
        clone.threshold = threshold;
        clone.controlType = controlType;
        clone.smoothingMaster = smoothingMaster;
        return clone;
    }

    public int GetNumberOfDisconnectedBindings() {
        return 1;
    }

    public string GetBindingDescription(int binding) {
        return "";
    }
}
