using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the user lets go of the playhead after dragging it.
    /// </summary>
    public class UIEvent_ScrubDragEnded : BaseEvent
    {
    }
}
