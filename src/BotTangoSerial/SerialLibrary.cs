/*
 * Installs the logger and the serial mode that later bridge openings read.
 */
namespace BotTangoSerial
{
    public static class SerialLibrary
    {
        public static void Setup(ILogger logger, SerialMode serialMode)
        {
            Utils.Logger = logger;
            Config.SerialMode = serialMode;
        }
    }
}
