/*
 * Holds the audio movement axis settings: the shared audio block, plus the range that a 0 to 1
 * reading is mapped onto. Clone deep-copies the shared block, so the copy's audio settings are
 * independent. sharedAudioConfiguration must be set before Clone runs.
 */
using UnityEngine;

public class AudioMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration {
    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration sharedAudioConfiguration;
    public float minRange;
    public float maxRange;

    public ILiveControlAxisSerializedConfiguration Clone() {
        AudioMovementControlAxis_SerializedConfiguration clone = new AudioMovementControlAxis_SerializedConfiguration();
        clone.sharedAudioConfiguration = sharedAudioConfiguration.Clone();
        clone.minRange = minRange;
        clone.maxRange = maxRange;
        return clone;
    }

    public int GetNumberOfDisconnectedBindings() {
        return 1;
    }

    public string GetBindingDescription(int binding) {
        return "";
    }
}
