/// <summary>
/// An audio media track, played through an AudioSource.
/// </summary>
public abstract class BotAudioEffector : BotMediaEffector
{
}
