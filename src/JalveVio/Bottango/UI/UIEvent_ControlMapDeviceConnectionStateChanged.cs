using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a control map's input device is connected or disconnected.
    /// </summary>
    public class UIEvent_ControlMapDeviceConnectionStateChanged : BaseEvent
    {
        public ILiveControlMap map;

        public UIEvent_ControlMapDeviceConnectionStateChanged(ILiveControlMap map)
        {
            this.map = map;
        }
    }
}
