using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a control scheme is deleted.
    /// </summary>
    public class UIEvent_ControlSchemeRemoved : BaseEvent
    {
    }
}
