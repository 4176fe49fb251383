/*
 * Fires trigger events from one digital button. Each GetTarget call treats a reading above 0 as
 * down, compares it with wasPressed from the previous call, and fires on press, release or both,
 * as configured. A fire invokes onInputCallback and returns a trigger target; other calls return
 * null. CreateOrRestoreConfiguration must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class DigitalButtonTriggerControlAxis : AbstractControlAxis {
    /// <summary>
    /// Down state from the previous call. It starts false, so a button already held on the first
    /// call fires as a press.
    /// </summary>
    private bool wasPressed;
    public override int GetNumerOfExpectedBindings() {
        return 1;
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver) {
        float reading = inputProviders[0].ReadCurrent(null);
        bool hi = (reading > 0f);
        bool fireTrigger = false;
        switch ((configuration as DigitalButtonTriggerControlAxis_SerializedConfiguration).controlType) {
            case DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnPress:
                if (hi && !wasPressed)
                    fireTrigger = true;
                break;
            case DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnRelease:
                if (!hi && wasPressed)
                    fireTrigger = true;
                break;
            case DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType.FireOnBoth:
                if (hi != wasPressed)
                    fireTrigger = true;
                break;
            default:
                break;
        }
        // Example in FireOnBoth mode with readings 0, 1, 1, 0: triggers fire on the second and
        // fourth calls.
        wasPressed = hi;

        if (fireTrigger) {
            onInputCallback?.Invoke();
            return new TriggerDriverTarget(driver);
        }
        return null;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration) {
        if (configuration != null && configuration as DigitalButtonTriggerControlAxis_SerializedConfiguration != null) {
            this.configuration = configuration;
        }
        else {
            // The control type keeps its enum default, so a fresh configuration fires on press.
            this.configuration = new DigitalButtonTriggerControlAxis_SerializedConfiguration();
        }
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType() {
        List<LiveInputUtilities.ControlValueType> list = new List<LiveInputUtilities.ControlValueType>();
        list.Add(LiveInputUtilities.ControlValueType.Digital);
        return list;
    }
}
