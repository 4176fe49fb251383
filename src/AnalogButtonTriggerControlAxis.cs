/*
 * Turns one analog input reading into edge-triggered events. Each GetTarget call compares the
 * reading with a threshold, keeps the result in wasPressed, and fires when the pressed state
 * changes in the direction the configuration selects. CreateOrRestoreConfiguration must run before
 * GetTarget, because GetTarget casts the stored configuration and reads its threshold, smoothing
 * and control type. A fire invokes onInputCallback and returns a trigger target; every other call
 * returns null.
 */
using UnityEngine;

public class AnalogButtonTriggerControlAxis : AbstractControlAxis {
    /// <summary>
    /// Read settings reused on every call and handed to the input provider. GetTarget copies the
    /// smoothing in from the configuration before each read, and CreateOrRestoreConfiguration fixes
    /// the clamp range at 0 to 1.
    /// </summary>
    private InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig();
    /// <summary>
    /// Pressed state from the previous GetTarget call. It starts false, so a reading above the
    /// threshold on the first call counts as a press.
    /// </summary>
    private bool wasPressed;
    public override int GetNumerOfExpectedBindings() {
        return 1;
    }
    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver) {
        configPassThrough.smoothingMaster = (configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration).smoothingMaster;
        // The comparison is strict: with the default threshold of 0.5, a reading of exactly 0.5
        // counts as released.
        bool pressed = inputProviders[0].ReadCurrent(configPassThrough) > (configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration).threshold;
        bool fireTrigger = false;
        switch ((configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration).controlType) {
            case AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress:
                if (pressed && !wasPressed)
                    fireTrigger = true;
                break;
            case AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease:
                if (!pressed && wasPressed)
                    fireTrigger = true;
                break;
            case AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnBoth:
                if (pressed != wasPressed)
                    fireTrigger = true;
                break;
            default:
                break;
        }
        // This is stored whether or not a trigger fired, so each edge fires at most once.
        wasPressed = pressed;

        if (fireTrigger) {
            onInputCallback?.Invoke();
            return new TriggerDriverTarget(driver);
        }
        return null;
    }

    public override System.Collections.Generic.List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType() {
        System.Collections.Generic.List<LiveInputUtilities.ControlValueType> list = new System.Collections.Generic.List<LiveInputUtilities.ControlValueType>();
        list.Add(LiveInputUtilities.ControlValueType.Analog);
        return list;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration) {
        // A configuration that belongs to another axis type is not kept; defaults replace it.
        if (configuration != null && configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration != null) {
            this.configuration = configuration;
        }
        else {
            this.configuration = new AnalogButtonTriggerControlAxis_SerializedConfiguration();
            (this.configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration).threshold = 0.5f;
            (this.configuration as AnalogButtonTriggerControlAxis_SerializedConfiguration).smoothingMaster = 0f;
        }
        // This is set after both branches, so restored and fresh configurations get the same 0 to
        // 1 smoothing clamp.
        this.configPassThrough.smoothingClampRange = new Vector2(0, 1);
    }
}
