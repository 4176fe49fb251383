using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the keyframes area switches to the dope sheet, where keys are dragged in time only.
    /// </summary>
    public class UIEvent_AnimationViewEnteredDope : BaseEvent
    {
    }
}
