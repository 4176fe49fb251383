namespace BotTangoSerial
{
    /// <summary>
    /// An effector on the device that is switched on and off at the times its curves give, known
    /// by the identifier the user set.
    /// </summary>
    public class OnOffEventCasterHardwareConfiguration : ISerialHardwareConfiguration
    {
        private readonly string identifier;
        private readonly bool startOn;

        public OnOffEventCasterHardwareConfiguration(string identifier, bool startOn)
        {
            this.identifier = identifier;
            this.startOn = startOn;
        }

        public Command GetRegisterCommand(SerialController controller)
        {
            return new Command.RegisterOnOffEventCaster(controller, identifier, startOn);
        }

        public Command GetDeregisterCommand(SerialController controller)
        {
            return new Command.DeregisterEffector(controller, identifier);
        }

        public string GetDescription()
        {
            return "On Off Event Caster " + identifier;
        }

        public string GetIdentifier()
        {
            return identifier;
        }
    }
}
