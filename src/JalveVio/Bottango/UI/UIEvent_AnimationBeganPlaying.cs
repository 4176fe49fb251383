using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when playback (or recording) of the selected clip begins.
    /// </summary>
    public class UIEvent_AnimationBeganPlaying : BaseEvent
    {
    }
}
