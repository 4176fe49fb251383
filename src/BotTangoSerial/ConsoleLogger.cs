using System;

namespace BotTangoSerial
{
    /// <summary>
    /// The logger used until SerialLibrary.Setup sets another: writes each message to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public void log(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
