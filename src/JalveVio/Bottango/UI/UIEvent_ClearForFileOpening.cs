using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent before a project file is opened, so that everything running stops and waits for it.
    /// </summary>
    public class UIEvent_ClearForFileOpening : BaseEvent
    {
    }
}
