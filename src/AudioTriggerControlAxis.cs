/*
 * Fires trigger events when an analyzed audio level crosses a threshold. GetTarget copies the
 * shared audio settings into a reused analyzer config, reads the single input, and compares the
 * result with the stored threshold and with the previous call's result in wasPressed. It fires on
 * a rise, a fall or both, as configured. A fire invokes onInputCallback and returns a trigger
 * target; other calls return null. CreateOrRestoreConfiguration must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioTriggerControlAxis : AbstractControlAxis, IAudioControlAxis {
    AudioInputAnalyzer.AudioInputAnalysisConfig configPassThrough = new AudioInputAnalyzer.AudioInputAnalysisConfig();
    /// <summary>
    /// Above-threshold state from the previous call. It starts false, so a loud first reading
    /// counts as a rise.
    /// </summary>
    private bool wasPressed;

    public override int GetNumerOfExpectedBindings() {
        return 1;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType() {
        List<LiveInputUtilities.ControlValueType> list = new List<LiveInputUtilities.ControlValueType>();
        list.Add(LiveInputUtilities.ControlValueType.Audio);
        return list;
    }

    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration GetSharedAudioSerializedConfig() {
        return (configuration as AudioTriggerControlAxis_SerializedConfiguration).sharedAudioConfiguration;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration) {
        if (configuration != null && configuration as AudioTriggerControlAxis_SerializedConfiguration != null) {
            this.configuration = configuration;
        }
        else {
            this.configuration = new AudioTriggerControlAxis_SerializedConfiguration();
            (this.configuration as AudioTriggerControlAxis_SerializedConfiguration).sharedAudioConfiguration = new AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration();
            (this.configuration as AudioTriggerControlAxis_SerializedConfiguration).threshold = 0.5f;
            (this.configuration as AudioTriggerControlAxis_SerializedConfiguration).controlType = AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeIncrease;
            // The shared block is assigned above first, because this call reaches it through the
            // stored configuration.
            GetSharedAudioSerializedConfig().SetToDefaults();
        }
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver) {
        GetSharedAudioSerializedConfig().WriteToConfigPassThrough(configPassThrough);
        // Example with threshold 0.5 and readings 0.2, 0.7, 0.8, 0.3: a rise is seen on the second
        // call and a fall on the fourth. Each check uses a strict greater-than.
        bool pressed = inputProviders[0].ReadCurrent(configPassThrough) > (configuration as AudioTriggerControlAxis_SerializedConfiguration).threshold;
        bool fireTrigger = false;

        switch ((configuration as AudioTriggerControlAxis_SerializedConfiguration).controlType) {
            case AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeIncrease:
                if (pressed && !wasPressed)
                    fireTrigger = true;
                break;
            case AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeDecrease:
                if (!pressed && wasPressed)
                    fireTrigger = true;
                break;
            case AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnBoth:
                if (pressed != wasPressed)
                    fireTrigger = true;
                break;
            default:
                break;
        }
        // This is stored after the switch, so each crossing fires only once.
        wasPressed = pressed;

        if (fireTrigger) {
            onInputCallback?.Invoke();
            return new TriggerDriverTarget(driver);
        }
        return null;
    }
}
