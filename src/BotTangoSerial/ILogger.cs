/*
 * Receives library log lines; Utils.Log passes each message to the configured instance.
 */
namespace BotTangoSerial
{
    public interface ILogger
    {
        void log(string msg);
    }
}
