using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when an edit of a control map begins.
    /// </summary>
    public class UIEvent_ControlMapEditingBegan : BaseEvent
    {
    }
}
