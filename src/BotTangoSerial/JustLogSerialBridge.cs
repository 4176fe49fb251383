namespace BotTangoSerial
{
    /// <summary>
    /// A bridge with no hardware behind it: each command is only logged, and nothing is ever read,
    /// so a handshake over it times out.
    /// </summary>
    public class JustLogSerialBridge : ISerialBridge
    {
        private bool open = true;

        public string PortName { get { return string.Empty; } }
        public bool IsOpen { get { return open; } }

        public void ClearIncomingBuffer()
        {
        }

        public string Read()
        {
            return null;
        }

        public void SendCommand(Command command, bool safe)
        {
            Utils.WireLine(command, "JUST_LOG");
        }

        public void ClosePort()
        {
            open = false;
        }

        public bool CanBeginHandshake()
        {
            return true;
        }
    }
}
