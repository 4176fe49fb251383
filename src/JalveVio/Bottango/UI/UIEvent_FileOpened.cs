using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent once a project file has been opened.
    /// </summary>
    public class UIEvent_FileOpened : BaseEvent
    {
    }
}
