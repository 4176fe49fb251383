// Stand-in for the ArduinoUploader library's ArduinoSketchUploader: uploads a program in an Intel HEX
// file to a board's bootloader over a serial port. It reads and checks the file, opens the port and
// writes the program page by page in the bootloader's STK500 (version 1) commands, each answered
// with in-sync and OK, reporting progress after each page and the state at the start and the end.
// Every board is spoken to in that one protocol; the bootloader itself is a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using ArduinoUploader.Hardware;

namespace ArduinoUploader
{
    public class ArduinoSketchUploader
    {
        private const byte GET_SYNC = 0x30, LOAD_ADDRESS = 0x55, PROG_PAGE = 0x64, LEAVE_PROGMODE = 0x51;
        private const byte CRC_EOP = 0x20, INSYNC = 0x14, OK = 0x10;

        private readonly ArduinoSketchUploaderOptions options;
        private readonly IArduinoUploaderLogger logger;
        private readonly IProgress<double> progress;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options, IArduinoUploaderLogger logger = null, IProgress<double> progress = null)
        {
            this.options = options;
            this.logger = logger;
            this.progress = progress;
        }

        /// <summary>
        /// Blocks until the upload ends; a failure is logged as an error and thrown.
        /// </summary>
        public void UploadSketch()
        {
            try
            {
                byte[] program = ReadHexFile(options.FileName);
                int pageSize = options.ArduinoModel == ArduinoModel.Mega2560 ? 256 : 128;
                // A bootloader that has not answered in 10 s is not there.
                using (var port = new SerialPort(options.PortName, 115200) { ReadTimeout = 10000 })
                {
                    port.Open();
                    logger?.SetState(State.Uploading);
                    Send(port, GET_SYNC);
                    for (int offset = 0; offset < program.Length; offset += pageSize)
                    {
                        int size = Math.Min(pageSize, program.Length - offset);
                        // The address is counted in 2-byte words.
                        Send(port, LOAD_ADDRESS, (byte)(offset / 2), (byte)(offset / 2 >> 8));
                        Send(port, new byte[] { PROG_PAGE, (byte)(size >> 8), (byte)size, (byte)'F' }.Concat(program.Skip(offset).Take(size)).ToArray());
                        progress?.Report((double)(offset + size) / program.Length);
                    }
                    Send(port, LEAVE_PROGMODE);
                }
                logger?.SetState(State.UploadComplete);
            }
            catch (Exception exception)
            {
                logger?.Error(exception.Message, exception);
                throw;
            }
        }

        private static void Send(SerialPort port, params byte[] command)
        {
            port.Write(command.Append(CRC_EOP).ToArray(), 0, command.Length + 1);
            if (port.ReadByte() != INSYNC || port.ReadByte() != OK)
            {
                throw new IOException("The bootloader did not take the command.");
            }
        }

        /// <summary>
        /// The program from address 0, unwritten bytes 0xFF. Each line of the file is a record, ':'
        /// then hex digits: length, address, type, data, and a checksum that makes the bytes sum to
        /// 0. Type 0 is data, 1 ends the file, 2 and 4 set the segment or upper address of the data
        /// after them.
        /// </summary>
        private static byte[] ReadHexFile(string fileName)
        {
            var program = new List<byte>();
            int baseAddress = 0;
            foreach (string line in File.ReadAllLines(fileName))
            {
                byte[] record = line.StartsWith(":") ? Convert.FromHexString(line.Substring(1)) : new byte[0];
                if (record.Length < 5 || record.Length != record[0] + 5 || record.Sum(b => b) % 256 != 0)
                {
                    throw new FormatException("Not an Intel HEX record in " + fileName + ": " + line);
                }
                int address = baseAddress + (record[1] << 8 | record[2]);
                switch (record[3])
                {
                    case 0:
                        for (int i = 0; i < record[0]; i++)
                        {
                            while (program.Count <= address + i)
                            {
                                program.Add(0xFF);
                            }
                            program[address + i] = record[4 + i];
                        }
                        break;
                    case 1:
                        return program.ToArray();
                    case 2:
                        baseAddress = (record[4] << 8 | record[5]) * 16;
                        break;
                    case 4:
                        baseAddress = (record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
            throw new FormatException(fileName + " has no end-of-file record.");
        }
    }
}
