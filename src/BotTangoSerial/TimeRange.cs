/*
 * An immutable pair of float start and end times, which effectors return to rank their commands.
 */
namespace BotTangoSerial
{
    public class TimeRange
    {
        public TimeRange(float startTime, float endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public float StartTime { get; }
        public float EndTime { get; }
    }
}
