using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Hides the settings of a control map.
    /// </summary>
    public class UIEvent_HideControlMapConfiguration : BaseEvent
    {
    }
}
