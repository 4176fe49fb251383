using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace BotTangoSerial
{
    /// <summary>
    /// A bridge over a serial port, opened when built. Lines end in "\n"; a read waits at most a
    /// few milliseconds.
    /// </summary>
    public class RealSerialBridge : ISerialBridge
    {
        private readonly SerialPort port;
        private readonly SerialController controller;

        public RealSerialBridge(string portName, int baudRate, SerialController controller)
        {
            this.controller = controller;
            port = new SerialPort(portName, baudRate);
            port.NewLine = "\n";
            port.Encoding = Encoding.UTF8;
            port.ReadTimeout = 10;
            port.WriteTimeout = 1000;
            port.Open();
        }

        public string PortName { get { return port.PortName; } }
        public bool IsOpen { get { return port.IsOpen; } }

        public void ClearIncomingBuffer()
        {
            port.DiscardInBuffer();
        }

        /// <summary>
        /// One line without its line end, or null when no whole line came in time or the device
        /// has gone (the manager's port check then stops the controller).
        /// </summary>
        public string Read()
        {
            try
            {
                return port.ReadLine().TrimEnd('\r');
            }
            catch (Exception exception) when (exception is TimeoutException || !File.Exists(port.PortName))
            {
                return null;
            }
        }

        /// <summary>
        /// A safe send writes an empty line first, which ends any partial line the device holds.
        /// </summary>
        public void SendCommand(Command command, bool safe)
        {
            port.Write((safe ? "\n" : string.Empty) + Utils.WireLine(command, controller.Name) + "\n");
        }

        /// <summary>
        /// A port whose device has gone is left: closing waits for writes that can no longer end.
        /// </summary>
        public void ClosePort()
        {
            if (File.Exists(port.PortName))
            {
                port.Close();
            }
        }

        public bool CanBeginHandshake()
        {
            return true;
        }
    }
}
