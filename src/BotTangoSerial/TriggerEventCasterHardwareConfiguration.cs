namespace BotTangoSerial
{
    /// <summary>
    /// An effector on the device that fires an event at the times its curves give, known by the
    /// identifier the user set.
    /// </summary>
    public class TriggerEventCasterHardwareConfiguration : ISerialHardwareConfiguration
    {
        private readonly string identifier;

        public TriggerEventCasterHardwareConfiguration(string identifier)
        {
            this.identifier = identifier;
        }

        public Command GetRegisterCommand(SerialController controller)
        {
            return new Command.RegisterTriggerEventCaster(controller, identifier);
        }

        public Command GetDeregisterCommand(SerialController controller)
        {
            return new Command.DeregisterEffector(controller, identifier);
        }

        public string GetDescription()
        {
            return "Trigger Event Caster " + identifier;
        }

        public string GetIdentifier()
        {
            return identifier;
        }
    }
}
