using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the user renames a hardware driver.
    /// </summary>
    public class UIEvent_ControllerNameChanged : BaseEvent
    {
        public SerialController controller;
        public string Name;

        public UIEvent_ControllerNameChanged(SerialController controller, string Name)
        {
            this.controller = controller;
            this.Name = Name;
        }
    }
}
