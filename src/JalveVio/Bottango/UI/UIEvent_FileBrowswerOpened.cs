using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a file dialog opens, which holds the program until it closes.
    /// </summary>
    public class UIEvent_FileBrowswerOpened : BaseEvent
    {
    }
}
