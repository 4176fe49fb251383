/*
 * Holds one sent command with its first send time and a retry count that the controller loop
 * increments on each resend.
 */
namespace BotTangoSerial
{
    internal class PendingCommand
    {
        private static readonly int MaxRetries = 3;

        public readonly Command Command;
        public readonly long SendTime;
        public int RetryCount;
        /// <summary>
        /// Expires after three retries or once more than 1000 ms have passed since SendTime; for
        /// example, a command sent at 5000 is expired from 5001 on.
        /// </summary>
        public bool IsExpired => RetryCount >= MaxRetries || SerialTime.Now > SendTime + 1000L;

        public PendingCommand(Command command, long sendTime)
        {
            this.Command = command;
            SendTime = sendTime;
            RetryCount = 0;
        }
    }
}
