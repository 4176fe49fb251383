/*
 * Holds the audio on/off axis settings: the shared audio block, the threshold, and whether the
 * output is inverted. Clone deep-copies the shared block, which must not be null. The axis reports
 * one binding, with an empty description.
 */
using UnityEngine;

public class AudioOnOffControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration {
    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration sharedAudioConfiguration;
    public float threshold;
    public bool inverted;

    public ILiveControlAxisSerializedConfiguration Clone() {
        AudioOnOffControlAxis_SerializedConfiguration clone = new AudioOnOffControlAxis_SerializedConfiguration();
        clone.sharedAudioConfiguration = sharedAudioConfiguration.Clone();
        clone.threshold = threshold;
        clone.inverted = inverted;
        return clone;
    }

    public int GetNumberOfDisconnectedBindings() {
        return 1;
    }

    public string GetBindingDescription(int binding) {
        return "";
    }
}
