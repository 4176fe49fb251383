namespace BotTangoSerial
{
    /// <summary>
    /// A switch on or off at one time (seconds, or milliseconds once cloned for the device); it has
    /// no length.
    /// </summary>
    public class OnOffCurve : ISerialCurve
    {
        public bool on;

        public OnOffCurve(float time, bool on)
        {
            StartTime = time;
            this.on = on;
        }

        public float StartTime { get; }
        public float EndTime => StartTime;

        public ISerialCurve CloneWithMSRelativeToStartTime(long now)
        {
            return new OnOffCurve(StartTime * 1000 + now, on);
        }

        public Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync, bool allowInstant)
        {
            return new Command.SetOnOffCurve(serialController, identifier, on, offsetFromLastSync, (long)StartTime);
        }
    }
}
