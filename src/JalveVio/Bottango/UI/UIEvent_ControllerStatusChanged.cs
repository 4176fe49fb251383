/*
 * Pairs a hardware driver with its new status; the constructor fills both public fields from its
 * two arguments without checking them.
 */
using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a hardware driver's status changes.
    /// </summary>
    public class UIEvent_ControllerStatusChanged : BaseEvent
    {
        public SerialController controller;
        public SerialControllerStatus status;

        public UIEvent_ControllerStatusChanged(SerialController controller, SerialControllerStatus status)
        {
            this.controller = controller;
            this.status = status;
        }
    }
}
