/*
 * Carries a device's err response line as the exception message.
 */
using System;

namespace BotTangoSerial
{
    public class SerialDeviceException : Exception
    {
        public SerialDeviceException(string response) : base(response)
        {

        }
    }
}
