using UnityEngine;

namespace BotTangoSerial
{
    /// <summary>
    /// A colour that changes from startColor to endColor between StartTime and EndTime.
    /// </summary>
    public class ColorCurve : ISerialCurve
    {
        public Color startColor;
        public Color endColor;

        public ColorCurve(float startTime, float endTime, Color startColor, Color endColor)
        {
            StartTime = startTime;
            EndTime = endTime;
            this.startColor = startColor;
            this.endColor = endColor;
        }

        public float StartTime { get; }
        public float EndTime { get; }

        public ISerialCurve CloneWithMSRelativeToStartTime(long now)
        {
            return new ColorCurve(StartTime * 1000 + now, EndTime * 1000 + now, startColor, endColor);
        }

        /// <summary>
        /// A curve with no duration may go out as an instant colour, which the device shows at once.
        /// </summary>
        public Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync, bool allowInstant)
        {
            if (allowInstant && EndTime <= StartTime)
            {
                return new Command.SetInstantColorCurve(serialController, identifier, endColor);
            }
            return new Command.SetColorCurve(serialController, identifier, offsetFromLastSync, this);
        }
    }
}
