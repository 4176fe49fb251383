using UnityEngine;

namespace BotTangoSerial
{
    /// <summary>
    /// An effector on the device that shows the colours its curves give, known by the identifier
    /// the user set; it starts at startColor, sent as 0..255 a channel.
    /// </summary>
    public class ColorEventCasterHardwareConfiguration : ISerialHardwareConfiguration
    {
        private readonly string identifier;
        private readonly Color startColor;

        public ColorEventCasterHardwareConfiguration(string identifier, Color startColor)
        {
            this.identifier = identifier;
            this.startColor = startColor;
        }

        public Command GetRegisterCommand(SerialController controller)
        {
            return new Command.RegisterColorEventCaster(controller, identifier,
                Mathf.RoundToInt(startColor.r * 255), Mathf.RoundToInt(startColor.g * 255), Mathf.RoundToInt(startColor.b * 255));
        }

        public Command GetDeregisterCommand(SerialController controller)
        {
            return new Command.DeregisterEffector(controller, identifier);
        }

        public string GetDescription()
        {
            return "Color Event Caster " + identifier;
        }

        public string GetIdentifier()
        {
            return identifier;
        }
    }
}
