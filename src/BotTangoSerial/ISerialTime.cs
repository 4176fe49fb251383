/*
 * A millisecond clock; SerialTime reads Now from its current implementation.
 */
namespace BotTangoSerial
{
    public interface ISerialTime
    {
        long Now { get; }
    }
}
