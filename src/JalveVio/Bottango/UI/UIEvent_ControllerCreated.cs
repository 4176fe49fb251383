using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a hardware driver is created or restored.
    /// </summary>
    public class UIEvent_ControllerCreated : BaseEvent
    {
        public SerialController controller;
        public SerialControllerMetaData metaData;

        public UIEvent_ControllerCreated(SerialController controller, SerialControllerMetaData metaData)
        {
            this.controller = controller;
            this.metaData = metaData;
        }
    }
}
