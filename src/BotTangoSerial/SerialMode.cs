/*
 * Chooses the bridge type: JUST_LOG builds a log-only bridge, and REAL builds a serial or
 * networked one.
 */
namespace BotTangoSerial
{
    public enum SerialMode
    {
        JUST_LOG,
        REAL
    }
}
