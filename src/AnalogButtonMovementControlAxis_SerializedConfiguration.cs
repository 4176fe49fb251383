/*
 * Plain data holding the movement axis settings. Clone copies every field into a new instance, and
 * the binding methods report how many buttons the control type needs and how to label them.
 */
using UnityEngine;

public class AnalogButtonMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        Absolute,
        RangedAbsolute,
        TwoAnalogButton,
        TwoAnalogButtonIncremental
    }

    public ControlType controlType;

    public bool inverted;
    /// <summary>
    /// minRange may be above maxRange, which reverses the incremental direction.
    /// </summary>
    public float minRange;
    public float maxRange;
    /// <summary>
    /// Percentage applied to the incremental movement rate; 100 keeps the base rate.
    /// </summary>
    public float speed;
    public float neutralTwoButton;
    public float smoothingMaster;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        return new AnalogButtonMovementControlAxis_SerializedConfiguration()
        {
            controlType = this.controlType,
            inverted = this.inverted,
            minRange = this.minRange,
            maxRange = this.maxRange,
            speed = this.speed,
            neutralTwoButton = this.neutralTwoButton,
            smoothingMaster = this.smoothingMaster
        };
    }

    public int GetNumberOfDisconnectedBindings()
    {
        if (controlType == AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton ||
            controlType == AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental)
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Empty when only one button is bound; otherwise index 0 is Btn 1 and any other index is Btn
    /// 2.
    /// </summary>
    public string GetBindingDescription(int binding)
    {
        if(GetNumberOfDisconnectedBindings() == 1)
        {
            return "";
        }

        if(binding == 0)
        {
            return "Btn 1";
        }
        else
        {
            return "Btn 2";
        }
    }
}
