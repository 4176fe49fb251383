using System;
using System.Runtime.CompilerServices;

namespace BotTangoSerial
{
    public static class Utils
    {
        public static ILogger Logger = new ConsoleLogger();

        /// <summary>
        /// Synchronized so log lines from several controller threads do not interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Log(string msg)
        {
            Logger?.log(msg);
        }

        public static void AssertThat(bool assertion, string message = "")
        {
            if (!assertion)
            {
                Log("ASSERTION FAILED: " + message);
                throw new Exception("Assertion failed: " + message);
            }
        }

        public static void AssertNotNull(object obj)
        {
            if (obj == null)
            {
                Log($"ASSERTION FAILED: Cannot be null");
                throw new Exception("Cannot be null");
            }
        }

        /// <summary>
        /// Empties the controller's command queue by logging each command, so those commands are
        /// never sent.
        /// </summary>
        public static void DebugDump(this SerialController controller)
        {
            Command command;
            while ((command = controller.GetNextCommand()) != null)
            {
                Log(command.Raw);
            }
        }
    }
}
