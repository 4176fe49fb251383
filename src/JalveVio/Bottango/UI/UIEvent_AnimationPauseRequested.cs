using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a pause of playback is asked for.
    /// </summary>
    public class UIEvent_AnimationPauseRequested : BaseEvent
    {
    }
}
