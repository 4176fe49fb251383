using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when playback of the selected clip stops.
    /// </summary>
    public class UIEvent_AnimationStoppedPlaying : BaseEvent
    {
    }
}
