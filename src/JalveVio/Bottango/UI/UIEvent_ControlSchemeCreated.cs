using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a control scheme is added.
    /// </summary>
    public class UIEvent_ControlSchemeCreated : BaseEvent
    {
    }
}
