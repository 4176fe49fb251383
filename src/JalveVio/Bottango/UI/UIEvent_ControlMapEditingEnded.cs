using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when an edit of a control map ends.
    /// </summary>
    public class UIEvent_ControlMapEditingEnded : BaseEvent
    {
    }
}
