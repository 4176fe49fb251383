using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Switches the program to its media mode.
    /// </summary>
    public class UIEvent_SetModeMedia : BaseEvent
    {
    }
}
