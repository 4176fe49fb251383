using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the selected frame of the clip changes.
    /// </summary>
    public class UIEvent_AnimationFrameSelectionChanged : BaseEvent
    {
    }
}
