using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Shows the settings of a control map.
    /// </summary>
    public class UIEvent_ShowControlMapConfiguration : BaseEvent
    {
        public ILiveControlMap map;

        public UIEvent_ShowControlMapConfiguration(ILiveControlMap map)
        {
            this.map = map;
        }
    }
}
