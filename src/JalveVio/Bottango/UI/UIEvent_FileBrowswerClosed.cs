using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent the frame after a file dialog has closed.
    /// </summary>
    public class UIEvent_FileBrowswerClosed : BaseEvent
    {
    }
}
