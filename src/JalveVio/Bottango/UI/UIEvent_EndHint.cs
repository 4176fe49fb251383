using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Hides the hint shown to the user.
    /// </summary>
    public class UIEvent_EndHint : BaseEvent
    {
    }
}
