/*
 * Exception types that the controller loop throws or reports: undeliverable commands, handshake
 * timeouts and device resets.
 */
using System;

namespace BotTangoSerial
{
    public class CommandUndeliverableException : Exception
    {
        public CommandUndeliverableException(Command command, string message) : base(message)
        {
        }
    }

    public class HandshakeTimeoutException : Exception
    {
    }

    public class DeviceResetException : Exception
    {
    }
}
