using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the scrub lock ends: the parts have reached the asked time.
    /// </summary>
    public class UIEvent_ScrubLockEnded : BaseEvent
    {
    }
}
