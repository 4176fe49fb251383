/// <summary>
/// Holds the audio trigger axis settings: the shared audio block, the crossing direction that
/// fires, and the threshold. Clone deep-copies the shared block, which must not be null. The axis
/// reports one binding, with an empty description.
/// </summary>
public class AudioTriggerControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration {
    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration sharedAudioConfiguration;
    public enum ControlType { FireOnVolumeIncrease, FireOnVolumeDecrease, FireOnBoth }
    public ControlType controlType;
    public float threshold;

    public ILiveControlAxisSerializedConfiguration Clone() {
        AudioTriggerControlAxis_SerializedConfiguration clone = new AudioTriggerControlAxis_SerializedConfiguration();
        clone.sharedAudioConfiguration = sharedAudioConfiguration.Clone();
        clone.threshold = threshold;
        clone.controlType = controlType;
        return clone;
    }

    public int GetNumberOfDisconnectedBindings() {
        return 1;
    }

    public string GetBindingDescription(int binding) {
        return "";
    }
}
