using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Switches the program to its hardware mode.
    /// </summary>
    public class UIEvent_SetModeHardware : BaseEvent
    {
    }
}
