using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the keyframes area switches to the graph view, where keys are dragged in value too.
    /// </summary>
    public class UIEvent_AnimationViewEnteredGraph : BaseEvent
    {
    }
}
