using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a hardware driver is deleted.
    /// </summary>
    public class UIEvent_ControllerDestroyed : BaseEvent
    {
        public SerialController controller;

        public UIEvent_ControllerDestroyed(SerialController controller)
        {
            this.controller = controller;
        }
    }
}
