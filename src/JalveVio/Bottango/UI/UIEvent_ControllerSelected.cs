using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the user selects a hardware driver in the hardware menu.
    /// </summary>
    public class UIEvent_ControllerSelected : BaseEvent
    {
        public SerialController controller;

        public UIEvent_ControllerSelected(SerialController controller)
        {
            this.controller = controller;
        }
    }
}
