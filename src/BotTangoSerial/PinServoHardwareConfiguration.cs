namespace BotTangoSerial
{
    /// <summary>
    /// A servo on a pin of the device, known by its pin: its signal range, its fastest signal
    /// change a second, and the signal it starts at.
    /// </summary>
    public class PinServoHardwareConfiguration : ISerialHardwareConfiguration
    {
        private readonly int pin;
        private readonly int minSignal;
        private readonly int maxSignal;
        private readonly int maxSignalPerSecond;
        private readonly int startSignal;

        public PinServoHardwareConfiguration(int pin, int minSignal, int maxSignal, int maxSignalPerSecond, int startSignal)
        {
            this.pin = pin;
            this.minSignal = minSignal;
            this.maxSignal = maxSignal;
            this.maxSignalPerSecond = maxSignalPerSecond;
            this.startSignal = startSignal;
        }

        public Command GetRegisterCommand(SerialController controller)
        {
            return new Command.RegisterPinServo(controller, pin, minSignal, maxSignal, maxSignalPerSecond, startSignal);
        }

        public Command GetDeregisterCommand(SerialController controller)
        {
            return new Command.DeregisterEffector(controller, GetIdentifier());
        }

        public string GetDescription()
        {
            return "Servo on pin " + pin;
        }

        public string GetIdentifier()
        {
            return pin.ToString();
        }
    }
}
