/// <summary>
/// Exposes the shared audio configuration of an audio control axis.
/// </summary>
public interface IAudioControlAxis
{
    AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration GetSharedAudioSerializedConfig();
}
