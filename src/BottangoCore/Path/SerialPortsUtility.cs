using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace BottangoCore.Path
{
    /// <summary>
    /// Finds the serial ports a hardware driver can open.
    /// </summary>
    public static class SerialPortsUtility
    {
        private const string PSEUDO_TERMINALS = "/dev/pts";

        /// <summary>
        /// The machine's serial ports, then its pseudo-terminals, which serial bridges to other
        /// programs use.
        /// </summary>
        public static List<string> GetAllPossiblePorts()
        {
            List<string> ports = SerialPort.GetPortNames().ToList();
            if (Directory.Exists(PSEUDO_TERMINALS))
            {
                ports.AddRange(Directory.GetFiles(PSEUDO_TERMINALS).Where(p => p.Substring(PSEUDO_TERMINALS.Length + 1).All(char.IsDigit)));
            }
            return ports;
        }
    }
}
