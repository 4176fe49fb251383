/*
 * Collects what the serial tests check from a controller's loop thread: errors go into a
 * thread-safe queue, the stop report sets an event the tests wait on, and the other reports are
 * ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using BotTangoSerial;

namespace Studio.Tests.Serial
{
    /// <summary>
    /// Records what a controller's loop thread reports.
    /// </summary>
    public class TestCallbacks : ISerialControllerCallbacks
    {
        /// <summary>
        /// Nothing here resets the event, so once it is set it stays set for later stops as well.
        /// </summary>
        public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim();
        public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

        public void OnHandshakeSuccessful(SerialController source, string driverVersion) { }
        public void OnHandshakeWrongVersion(SerialController source, string driverVersion) { }
        public void OnHandshakeListenOnly(SerialController source, string driverVersion) { }
        public void OnError(SerialController source, Exception error, bool isFatal) { Errors.Enqueue(error); }
        public void OnControllerStopped(SerialController source, string portName) { Stopped.Set(); }
        public void OnMotorPositionReported(SerialController source, float position) { }
    }
}
