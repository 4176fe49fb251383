namespace BotTangoSerial
{
    /// <summary>
    /// A trigger event at one time in milliseconds; it has no length.
    /// </summary>
    public class TriggerCurve : ISerialCurve
    {
        private readonly long timeInMS;

        public TriggerCurve(long timeInMS)
        {
            this.timeInMS = timeInMS;
        }

        public float StartTime => timeInMS;
        public float EndTime => timeInMS;

        public ISerialCurve CloneWithMSRelativeToStartTime(long now)
        {
            return new TriggerCurve(timeInMS + now);
        }

        public Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync, bool allowInstant)
        {
            return new Command.SetTriggerCurve(serialController, identifier, offsetFromLastSync, timeInMS);
        }
    }
}
