/*
 * Drives an on/off target from one digital button, either following the button while it is held or
 * flipping the state once per press. Toggle state lives in lastOn and pressed, which persist
 * across GetTarget calls; hold mode keeps no state. onInputCallback fires only when the on state
 * differs from the cached target taken before input. CreateOrRestoreConfiguration must run before
 * GetTarget.
 */
using System.Collections.Generic;
using UnityEngine;

public class DigitalButtonOnOffControlAxis : AbstractControlAxis {
    /// <summary>
    /// Output state in toggle mode; it starts off.
    /// </summary>
    private bool lastOn = false;
    private bool pressed = false;

    public override int GetNumerOfExpectedBindings() {
        return 1;
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver) {
        float reading = inputProviders[0].ReadCurrent(null);

        OnOffDriverTarget ret = null;
        switch ((configuration as DigitalButtonOnOffControlAxis_SerializedConfiguration).controlType) {
            case DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold:
                if ((configuration as DigitalButtonOnOffControlAxis_SerializedConfiguration).inverted) {
                    // When inverted, holding the button gives off and releasing it gives on.
                    if (reading > 0)
                        ret = new OnOffDriverTarget(driver, false);
                    else
                        ret = new OnOffDriverTarget(driver, true);
                }
                else {
                    if (reading > 0)
                        ret = new OnOffDriverTarget(driver, true);
                    else
                        ret = new OnOffDriverTarget(driver, false);
                }
                break;
            case DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle:
                // Toggles once per press. pressed blocks repeats until the reading falls back to 0.
                if (reading > 0 && !pressed) {
                    // Example from off with readings 1, 1, 0, 1: the outputs are on, on, on, off.
                    lastOn = !lastOn;
                    pressed = true;
                }
                else if (reading <= 0)
                    pressed = false;
                ret = new OnOffDriverTarget(driver, lastOn);                    
                break;
            default:
                break;
        }
        // This is reached only when the control type matches no case, and falls back to off.
        if (ret == null)
            ret = new OnOffDriverTarget(driver, false);
        if (onInputCallback != null && ret.on != (cachedPreInputTarget as OnOffDriverTarget).on)
            onInputCallback();
        return ret;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration) {
        if (configuration != null && configuration as DigitalButtonOnOffControlAxis_SerializedConfiguration != null) {
            this.configuration = configuration;
        }
        else {
            // The control type keeps its enum default, Hold, so a fresh configuration follows the
            // button without inverting it.
            this.configuration = new DigitalButtonOnOffControlAxis_SerializedConfiguration();
            (this.configuration as DigitalButtonOnOffControlAxis_SerializedConfiguration).inverted = false;
        }
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType() {
        List<LiveInputUtilities.ControlValueType> list = new List<LiveInputUtilities.ControlValueType>();
        list.Add(LiveInputUtilities.ControlValueType.Digital);
        return list;
    }
}
