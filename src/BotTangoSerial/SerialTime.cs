/*
 * Supplies the library's millisecond clock. Now reads the current provider, which by default
 * counts milliseconds since that SystemTimeProvider was created. Assigning Now swaps in a
 * FakeTimeProvider that returns the assigned value until the next assignment.
 */
using System;

namespace BotTangoSerial
{
    public class SerialTime
    {
        internal static ISerialTime _time = new SystemTimeProvider();

        public static long Now
        {
            get
            {
                return _time.Now;
            }
            set
            {
                _time = new FakeTimeProvider(value);
            }
        }
    }

    internal class SystemTimeProvider : ISerialTime
    {
        private long _baseline = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

        public long Now
        {
            get
            {
                // DateTime ticks are 100 ns, so dividing by TicksPerMillisecond (10 000) gives
                // milliseconds, and subtracting the baseline makes the first reading start near 0.
                return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - _baseline;
            }
        }
    }

    internal class FakeTimeProvider : ISerialTime
    {
        private long _fakeTime;

        public long Now
        {
            get
            {
                return _fakeTime;
            }
        }

        public FakeTimeProvider(long fakeTime)
        {
            _fakeTime = fakeTime;
        }
    }
}
