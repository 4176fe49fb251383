using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the user is done configuring a control map.
    /// </summary>
    public class UIEvent_ControlMapConfigurationCompleted : BaseEvent
    {
    }
}
