using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when tracks are removed from the selected clip.
    /// </summary>
    public class UIEvent_AnimationTracksRemoved : BaseEvent
    {
    }
}
