using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BotTangoSerial
{
    /// <summary>
    /// A bridge over TCP: listens on the network port (any address) and the device connects as a
    /// client. Lines end in "\n"; a read waits at most a few milliseconds.
    /// </summary>
    public class NetworkedSerialBridge : ISerialBridge
    {
        private const int WAIT_IN_MICROSECONDS = 10_000;

        private readonly TcpListener listener;
        private readonly SerialController controller;
        private readonly int networkPort;
        private readonly byte[] buffer = new byte[1024];
        private TcpClient client;
        private string incoming = string.Empty;
        private bool open;

        public NetworkedSerialBridge(int networkPort, SerialController controller)
        {
            this.networkPort = networkPort;
            this.controller = controller;
            listener = new TcpListener(IPAddress.Any, networkPort);
            listener.Start();
            open = true;
        }

        public string PortName { get { return networkPort.ToString(); } }
        public bool IsOpen { get { return open; } }

        /// <summary>
        /// Accepts the device once it connects, waiting a few milliseconds at most each call.
        /// </summary>
        public bool CanBeginHandshake()
        {
            if (client == null && listener.Server.Poll(WAIT_IN_MICROSECONDS, SelectMode.SelectRead))
            {
                client = listener.AcceptTcpClient();
                client.NoDelay = true;
                client.SendTimeout = 1000;
            }
            return client != null;
        }

        public void ClearIncomingBuffer()
        {
            incoming = string.Empty;
            while (client != null && client.Available > 0)
            {
                client.Client.Receive(buffer);
            }
        }

        /// <summary>
        /// One line without its line end, or null when no whole line came in time. Throws when the
        /// device has closed the connection.
        /// </summary>
        public string Read()
        {
            if (incoming.IndexOf('\n') < 0 && client.Client.Poll(WAIT_IN_MICROSECONDS, SelectMode.SelectRead))
            {
                int count = client.GetStream().Read(buffer, 0, buffer.Length);
                if (count == 0)
                {
                    throw new IOException("The device closed the connection");
                }
                incoming += Encoding.UTF8.GetString(buffer, 0, count);
            }
            int end = incoming.IndexOf('\n');
            if (end < 0)
            {
                return null;
            }
            string line = incoming.Substring(0, end).TrimEnd('\r');
            incoming = incoming.Substring(end + 1);
            return line;
        }

        /// <summary>
        /// A safe send writes an empty line first, which ends any partial line the device holds.
        /// </summary>
        public void SendCommand(Command command, bool safe)
        {
            byte[] bytes = Encoding.UTF8.GetBytes((safe ? "\n" : string.Empty) + Utils.WireLine(command, controller.Name) + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void ClosePort()
        {
            open = false;
            client?.Close();
            listener.Stop();
        }
    }
}
