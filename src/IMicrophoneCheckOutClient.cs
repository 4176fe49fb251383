/// <summary>
/// Something that checks a microphone's audio source out of MediaManager and returns it when done.
/// </summary>
public interface IMicrophoneCheckOutClient
{
}
