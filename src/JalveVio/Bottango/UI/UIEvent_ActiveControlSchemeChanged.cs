using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when another control scheme becomes the active one.
    /// </summary>
    public class UIEvent_ActiveControlSchemeChanged : BaseEvent
    {
    }
}
