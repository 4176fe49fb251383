namespace BotTangoSerial
{
    /// <summary>
    /// A trigger event at one time (seconds, or milliseconds once cloned for the device); it has no
    /// length.
    /// </summary>
    public class TriggerCurve : ISerialCurve
    {
        public TriggerCurve(float time)
        {
            StartTime = time;
        }

        public float StartTime { get; }
        public float EndTime => StartTime;

        public ISerialCurve CloneWithMSRelativeToStartTime(long now)
        {
            return new TriggerCurve(StartTime * 1000 + now);
        }

        public Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync, bool allowInstant)
        {
            return new Command.SetTriggerCurve(serialController, identifier, offsetFromLastSync, (long)StartTime);
        }
    }
}
