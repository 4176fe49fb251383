using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Switches the program to its configure mode.
    /// </summary>
    public class UIEvent_SetModeConfigure : BaseEvent
    {
    }
}
