using System;
using System.Runtime.CompilerServices;
using System.Text;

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
        /// The line a bridge writes for a command, without its newline: Raw, then ",h" and the sum
        /// of Raw's UTF-8 bytes. Raw is read once, since reading it can stamp the sync time. The
        /// line is logged behind ">>> ", the four characters that mark an outgoing line.
        /// </summary>
        internal static string WireLine(Command command, string controllerName)
        {
            string raw = command.Raw;
            int sum = 0;
            foreach (byte b in Encoding.UTF8.GetBytes(raw))
            {
                sum += b;
            }
            string line = raw + ",h" + sum;
            Log($">>> (t{SerialTime.Now:0,0}) {controllerName} \"{line}\"");
            return line;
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
