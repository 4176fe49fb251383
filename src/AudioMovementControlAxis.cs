/*
 * Maps an analyzed audio level onto a movement target. Each GetTarget call copies the shared audio
 * settings into a reused analyzer config, reads the single input, and interpolates between
 * minRange and maxRange. onInputCallback fires only when the new target differs from the cached
 * target taken before input was applied. CreateOrRestoreConfiguration must run first, since
 * GetTarget and GetSharedAudioSerializedConfig cast the stored configuration.
 */
using System.Collections.Generic;
using UnityEngine;


public class AudioMovementControlAxis : AbstractControlAxis, IAudioControlAxis {

    AudioInputAnalyzer.AudioInputAnalysisConfig configPassThrough = new AudioInputAnalyzer.AudioInputAnalysisConfig();

    public override int GetNumerOfExpectedBindings() {
        return 1;
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver) {
        AudioMovementControlAxis_SerializedConfiguration config = configuration as AudioMovementControlAxis_SerializedConfiguration;
        // The shared settings are rewritten into the analyzer config on every call, so edits to
        // them take effect on the next read.
        GetSharedAudioSerializedConfig().WriteToConfigPassThrough(configPassThrough);
        float reading = inputProviders[0].ReadCurrent(configPassThrough);
        // Mathf.Lerp clamps its factor to 0 to 1. With the default range of 0 to 1, a reading of
        // 0.3 gives 0.3 and a reading of 1.4 gives 1.
        MovementDriverTarget ret = new MovementDriverTarget(driver, Mathf.Lerp(config.minRange, config.maxRange, reading));

        // cachedPreInputTarget must be a MovementDriverTarget here. The approximate comparison
        // keeps tiny float differences from firing the callback.
        if (onInputCallback != null && !Mathf.Approximately((cachedPreInputTarget as MovementDriverTarget).targetMovement, ret.targetMovement))
            onInputCallback();
        return ret;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType() {
        List<LiveInputUtilities.ControlValueType> list = new List<LiveInputUtilities.ControlValueType>();
        list.Add(LiveInputUtilities.ControlValueType.Audio);
        return list;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration) {
        if (configuration != null && configuration as AudioMovementControlAxis_SerializedConfiguration != null) {
            this.configuration = configuration;
        }
        else {
            this.configuration = new AudioMovementControlAxis_SerializedConfiguration();
            (this.configuration as AudioMovementControlAxis_SerializedConfiguration).sharedAudioConfiguration = new AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration();
            (this.configuration as AudioMovementControlAxis_SerializedConfiguration).maxRange = 1;
            // This runs after the new configuration and its shared block are assigned, because it
            // reaches the block through the stored configuration.
            GetSharedAudioSerializedConfig().SetToDefaults();
        }
    }

    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration GetSharedAudioSerializedConfig() {
        return (configuration as AudioMovementControlAxis_SerializedConfiguration).sharedAudioConfiguration;
    }
}
