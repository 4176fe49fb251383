using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a new, empty project is opened.
    /// </summary>
    public class UIEvent_NewProjectLoaded : BaseEvent
    {
    }
}
