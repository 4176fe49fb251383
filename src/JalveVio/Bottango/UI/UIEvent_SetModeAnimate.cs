using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Switches the program to its animate mode.
    /// </summary>
    public class UIEvent_SetModeAnimate : BaseEvent
    {
    }
}
