/*
 * Switches an on/off target from an analyzed audio level. Each GetTarget call copies the shared
 * audio settings into a reused analyzer config, reads the single input, and compares the reading
 * with the threshold, optionally inverted. onInputCallback fires only when the on state differs
 * from the cached target taken before input. CreateOrRestoreConfiguration must run before
 * GetTarget, which casts the stored configuration.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioOnOffControlAxis : AbstractControlAxis, IAudioControlAxis {
    AudioInputAnalyzer.AudioInputAnalysisConfig configPassThrough = new AudioInputAnalyzer.AudioInputAnalysisConfig();

    public override int GetNumerOfExpectedBindings() {
        return 1;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType() {
        List<LiveInputUtilities.ControlValueType> list = new List<LiveInputUtilities.ControlValueType>();
        list.Add(LiveInputUtilities.ControlValueType.Audio);
        return list;
    }

    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration GetSharedAudioSerializedConfig() {
        return (configuration as AudioOnOffControlAxis_SerializedConfiguration).sharedAudioConfiguration;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration) {
        if (configuration != null && configuration as AudioOnOffControlAxis_SerializedConfiguration != null) {
            this.configuration = configuration;
        }
        else {
            this.configuration = new AudioOnOffControlAxis_SerializedConfiguration();
            (this.configuration as AudioOnOffControlAxis_SerializedConfiguration).sharedAudioConfiguration = new AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration();
            (this.configuration as AudioOnOffControlAxis_SerializedConfiguration).threshold = 0.5f;
            (this.configuration as AudioOnOffControlAxis_SerializedConfiguration).inverted = false;
            // The shared block must be assigned above first, because this call reaches it through
            // the stored configuration.
            GetSharedAudioSerializedConfig().SetToDefaults();
        }
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver) {
        AudioOnOffControlAxis_SerializedConfiguration config = configuration as AudioOnOffControlAxis_SerializedConfiguration;
        GetSharedAudioSerializedConfig().WriteToConfigPassThrough(configPassThrough);
        float reading = inputProviders[0].ReadCurrent(configPassThrough);
        // This starting value is replaced in every branch below.
        OnOffDriverTarget ret = new OnOffDriverTarget(driver, false);
        // The comparison is strict: at threshold 0.5, a reading of exactly 0.5 counts as below,
        // which gives off normally and on when inverted.
        if (config.inverted) {
            if (reading > config.threshold) {
                ret = new OnOffDriverTarget(driver, false);
            }
            else {
                ret = new OnOffDriverTarget(driver, true);
            }
        }
        else {
            if (reading > config.threshold) {
                ret = new OnOffDriverTarget(driver, true);
            }
            else {
                ret = new OnOffDriverTarget(driver, false);
            }
        }
        // Only the on state is compared, so repeated calls at the same level do not fire the
        // callback again.
        if (onInputCallback != null && ret.on != (cachedPreInputTarget as OnOffDriverTarget).on)
            onInputCallback();
        return ret;
    }
}
