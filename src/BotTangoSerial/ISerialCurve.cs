namespace BotTangoSerial
{
    /// <summary>
    /// Curve timing in seconds, turned into a set-curve command for the device.
    /// </summary>
    public interface ISerialCurve
    {
        // We can check this but we don't read it.
        float StartTime { get; }
        float EndTime { get; }

        /// <summary>
        /// Copies the curve with times in milliseconds relative to the given now.
        /// </summary>
        ISerialCurve CloneWithMSRelativeToStartTime(long now);
        Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync, bool allowInstant);
    }
}
