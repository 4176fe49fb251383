/*
 * Runs one device connection on its own thread. Start stores the expected version and the
 * callbacks, then OpenThread waits for any stopping run and starts a thread that opens a bridge,
 * performs the handshake and enters ReadWriteLoop. That loop sends the controller's commands one
 * at a time, holding each as _pendingCommand until an OK reply clears it, reads and classifies
 * device lines, and queues time syncs. Stop ends the loop through a volatile flag and
 * StopImmediate by interrupting; either way the thread's finally block deregisters effectors if
 * the handshake succeeded, closes the port, resets shared state and calls OnControllerStopped.
 */
using System;
using System.Threading;

namespace BotTangoSerial
{
    public class SerialControllerLoop
    {
        /// <summary>
        /// Interval in milliseconds. Once SerialTime.Now exceeds the controller's LastSyncTimeInMS
        /// by more than 30 000, each loop pass adds a SyncTime priority command; for example, a
        /// last sync at 10 000 gives a first request at 40 001.
        /// </summary>
        private const int TIME_SYNC_INTERVAL = 30_000;

        public string Port
        {
            get
            {
                // While the bridge is being built, this reports the port being opened; after that,
                // the bridge's own name, or empty when there is no bridge.
                return openingPortName != null ? openingPortName : _bridge?.PortName ?? string.Empty;
            }
        }

        public bool IsStarted
        {
            get
            {
                // Returns false right after Stop even if the old thread is still finishing,
                // because Stop clears _loopThread.
                return _loopThread?.IsAlive ?? false;
            }
        }

        public bool HasOpenBridge
        {
            get
            {
                return _bridge != null && _bridge.IsOpen;
            }
        }

        private Thread _loopThread;
        /// <summary>
        /// Holds the thread of the last stopped run; OpenThread joins it before starting a new one.
        /// </summary>
        private Thread _stoppingThread;
        private readonly SerialController _controller;
        private ISerialBridge _bridge;
        /// <summary>
        /// The one command sent but not yet answered with OK. While it is set, Transmit resends it
        /// instead of taking a new command.
        /// </summary>
        private PendingCommand _pendingCommand;
        private string _versionNumber;
        private readonly HandshakeValidator _handshakeValidator = new HandshakeValidator();
        /// <summary>
        /// Set to true only by a handshake that matched the version and accepted commands. It gates
        /// transmitting, periodic syncs and deregistration at shutdown.
        /// </summary>
        private bool _handshakeSuccess;
        private bool isNetworked;
        private ISerialControllerCallbacks callbacks;

        public SerialControllerLoop(SerialController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Serial start: records the version the handshake must match and the callbacks, then runs
        /// the connection on a new thread.
        /// </summary>
        public void Start(string portName, int baudRate, string versionNumber, ISerialControllerCallbacks callbacks)
        {
            _versionNumber = versionNumber;
            this.callbacks = callbacks;
            OpenThread(new BridgeStartArguments_Serial(portName, baudRate));
        }

        /// <summary>
        /// Network start: same as the serial overload, except that the bridge is built from a
        /// network port number.
        /// </summary>
        public void Start(int networkPort, string versionNumber, ISerialControllerCallbacks callbacks)
        {
            _versionNumber = versionNumber;
            this.callbacks = callbacks;
            OpenThread(new BridgeStartArguments_Network(networkPort));
        }

        private void OpenThread(BridgeStartArguments bridgeStartArguments)
        {
            // A stopped run still cleaning up would close this run's bridge and reset its state,
            // so it is waited for first.
            _stoppingThread?.Join();
            // The whole run lives on this thread: open the bridge, handshake, then loop until
            // terminateLoopThread is set or an exception ends it.
            _loopThread = new Thread(
                (object s) =>
            {
                try
                {
                    isNetworked = bridgeStartArguments is BridgeStartArguments_Network;
                    if (!isNetworked)
                    {
                        Utils.Log("Starting Serial Controller " + _controller.Name + " Loop on port " + bridgeStartArguments.PortName());
                    }
                    else
                    {
                        Utils.Log("Starting Networked Controller " + _controller.Name + " Loop on port " + bridgeStartArguments.PortName());
                    }

                    CheckForInterrupt();
                    OpenSerialBridge(bridgeStartArguments);
                    // A Stop that arrives while the bridge is opening skips the loop and goes
                    // straight to cleanup.
                    if (!terminateLoopThread)
                    {
                        ReadWriteLoop(callbacks);
                    }
                }
                catch (Exception ex)
                {
                    // Both branches report the error as fatal; an interrupt from StopImmediate is
                    // only logged differently.
                    if (ex is ThreadInterruptedException)
                    {
                        Utils.Log("Intentional Loop thread interrupt");

                        callbacks.OnError(_controller, ex, true);
                    }
                    else
                    {
                        Utils.Log($"ERR {ex.GetType().Name} in SerialControllerLoop: {ex.Message} trace: {ex.StackTrace}");
                        callbacks.OnError(_controller, ex, true);
                    }
                }
                finally
                {
                    try
                    {
                        // Deregistration is sent only to a device that accepted the handshake. Any
                        // exception from it is swallowed, so the port still closes and the state
                        // still resets.
                        if (_handshakeSuccess)
                        {
                            _bridge?.SendCommand(new Command.DeregisterAllEffectors(_controller), true);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    _bridge?.ClosePort();

                    // Reset so that the next Start begins with no handshake, no pending command
                    // and the stop flag cleared.
                    _handshakeSuccess = false;
                    _loopThread = null;
                    _pendingCommand = null;
                    terminateLoopThread = false;
                    callbacks.OnControllerStopped(_controller, bridgeStartArguments.PortName());
                }
            }
            );
            _loopThread.Start();
        }

        private void OpenSerialBridge(BridgeStartArguments bridgeStartArguments)
        {
            // An already open bridge is only logged; a new bridge still replaces it below.
            if (_bridge != null && _bridge.IsOpen)
            {
                Utils.Log($"Existing Bridge is already open on port " + bridgeStartArguments.PortName() + ".");
            }

            Utils.Log("Opening Serial Bridge on port " + bridgeStartArguments.PortName());
            openingPortName = bridgeStartArguments.PortName(); // this is for the "pending window" while we try to open the port. This won't be set in the AlreadyOpen case

            // Config.SerialMode picks the bridge. REAL builds a serial or networked bridge
            // according to the argument type; any other mode builds a JustLogSerialBridge.
            if (Config.SerialMode == SerialMode.REAL)
            {
                if (bridgeStartArguments is BridgeStartArguments_Serial)
                {
                    _bridge = new RealSerialBridge((bridgeStartArguments as BridgeStartArguments_Serial).portName, (bridgeStartArguments as BridgeStartArguments_Serial).baudRate, _controller);
                }
                else if (bridgeStartArguments is BridgeStartArguments_Network)
                {
                    _bridge = new NetworkedSerialBridge((bridgeStartArguments as BridgeStartArguments_Network).networkPort, _controller);
                }
            }
            else //SerialMode.JUST_LOG
            {
                _bridge = new JustLogSerialBridge();
            }

            openingPortName = null;

            Utils.Log("Opened Serial Bridge on port " + bridgeStartArguments.PortName());
        }

        private void CheckForInterrupt()
        {
            // Serial runs sleep 1 ms here, which gives StopImmediate's Interrupt a blocking point
            // where ThreadInterruptedException can be thrown and also paces each loop pass.
            if (!isNetworked)
            {
                Thread.Sleep(1); //interrrupt after 0ms does not actually interrupt at 0 ms. We don't check for interrupt for the initial opening of a networked client
            }
        }

        public void Stop()
        {
            Utils.Log("SerialControllerLoop.Stop()");
            // The handshake and read/write loops both check this volatile flag, so the thread
            // exits at its next check without being interrupted.
            terminateLoopThread = true;
            // The ?? keeps the earlier stopping thread when Stop is called again with no running
            // thread, so OpenThread still joins it.
            _stoppingThread = _loopThread ?? _stoppingThread;
            _loopThread = null;
            _pendingCommand = null;
            //don't interrupt during normal stop
            //The Thread can have multiple stop requests stacked up, so if this one is not handled 
            //quickly enough it may interrupt some future loop
        }

        /// <summary>
        /// A serial run that is interrupted throws ThreadInterruptedException at its next
        /// Thread.Sleep, which the run's catch reports as fatal before the usual cleanup. The
        /// bridge is also closed here, from the caller's thread.
        /// </summary>
        public void StopImmediate()
        {
            if (_loopThread != null)
            {
                _loopThread.Interrupt(); //might interrupt a Thread.Sleep() in the triple thread serial manager register 
            }
            _bridge?.ClosePort();
        }

        private volatile bool terminateLoopThread = false;
        private string openingPortName;

        /// <summary>
        /// Writes wait for replies. lastWriteSucceeded starts false, so nothing is taken from the
        /// controller until a response returns true (OK or HASH_FAIL), such as the OK to the
        /// initial time sync. Each send sets the flag false again until the next such response.
        /// </summary>
        private void ReadWriteLoop(ISerialControllerCallbacks callbacks)
        {
            PerformHandshake(callbacks);
            // After a wrong-version or listen-only handshake, the loop keeps reading and logging
            // responses but never transmits or syncs.
            if (_handshakeSuccess)
            {
                SyncTimeWithDeviceNow();
            }
            bool lastWriteSucceeded = false;
            while (!terminateLoopThread)
            {
                CheckForInterrupt();

                if (_handshakeSuccess)
                {
                    if (lastWriteSucceeded)
                    {
                        // If no command is queued, Transmit returns false and the flag stays true,
                        // so the next pass asks again.
                        if (Transmit(callbacks))
                        {
                            lastWriteSucceeded = false;
                        }
                    }
                }
                if (CheckResponse(callbacks))
                {
                    lastWriteSucceeded = true;
                }
                if (_handshakeSuccess)
                {
                    if (SerialTime.Now - _controller.LastSyncTimeInMS > TIME_SYNC_INTERVAL)
                    {
                        _controller.AddPriorityCommand(new Command.SyncTime(_controller));
                    }
                }

            }
        }

        private static readonly string READY = "OK";

        /// <summary>
        /// Reads one line. A null read returns false with nothing logged, and an empty line is
        /// neither logged nor matched. OK clears the pending command and returns true. HASH_FAIL
        /// returns true but keeps the pending command, so Transmit resends it. err reports a
        /// non-fatal SerialDeviceException. BOOT reports a non-fatal reset, lets the controller
        /// handle it and resyncs at once. Any other line returns false.
        /// </summary>
        private bool CheckResponse(ISerialControllerCallbacks callbacks)
        {
            string response = _bridge.Read();
            if (response == null)
            {
                return false;
            }

            // Round-trip time is measured from the pending command's first send, not from a retry;
            // for example, sent at 5000 and OK read at 5042 logs 42 ms.
            if (_pendingCommand != null && response.StartsWith(READY))
            {
                long responseTime = SerialTime.Now - _pendingCommand.SendTime;
                Utils.Log($"<< (t{SerialTime.Now:0,0}) {_controller.Name} \"{response}\" (round trip time: {responseTime}" + "ms)");
            }
            else if(response != string.Empty)
            {
                Utils.Log($"<< (t{SerialTime.Now:0,0}) {_controller.Name} \"{response}\"");
            }

            if (response.StartsWith(READY))
            {
                _pendingCommand = null;
                return true;
            }
            else if (response.StartsWith(HASH_FAILED))
            {
                Utils.Log($"Recieved hash failed" );
                return true;
            }
            else if (response.StartsWith(ERROR))
            {
                var exception = new SerialDeviceException(response);
                Utils.Log($"ERR: Recieved serial error " + exception);
                callbacks.OnError(_controller, exception, false);
            }
            else if (response.StartsWith(BOOT_MESSAGE))
            {
                Utils.Log($"ERR: Recieved Device Reset Message");
                callbacks.OnError(_controller, new DeviceResetException(), false);

                _controller.HandleDeviceReset();

                SyncTimeWithDeviceNow();
            }

            return false;
        }

        private void SyncTimeWithDeviceNow()
        {
            _bridge.SendCommand(new Command.SyncTime(_controller), true);
        }

        /// <summary>
        /// Sends a request carrying a random number from 0 to 9999 and validates each read against
        /// it and the expected version. Timing starts with the first request, which is sent only
        /// once CanBeginHandshake is true. Requests repeat after more than 2000 ms, and
        /// HandshakeTimeoutException is thrown after more than 6000 ms, so requests go out at about
        /// 0, 2001 and 4002 before a timeout at 6001.
        /// </summary>
        private void PerformHandshake(ISerialControllerCallbacks callbacks)
        {
            // Clears older input so that earlier lines are not validated as replies to this
            // request.
            _bridge.ClearIncomingBuffer();

            int randNumber = new Random().Next(0, 10000);
            long handshakeStartTime = SerialTime.Now;
            long lastRequestSentTime = SerialTime.Now;
            bool firstRequestSent = false;
            // If Stop arrives first, this returns with _handshakeSuccess left false.
            while (!terminateLoopThread)
            {
                if (_bridge.CanBeginHandshake())
                {
                    if (!firstRequestSent)
                    {
                        _bridge.SendCommand(new Command.RequestHandshake(_controller, randNumber), true);
                        handshakeStartTime = SerialTime.Now;
                        lastRequestSentTime = SerialTime.Now;
                        firstRequestSent = true;
                    }

                    CheckForInterrupt();

                    string response = _bridge.Read();
                    if (response != null && response != string.Empty)
                    {
                        Utils.Log($"<< (t{SerialTime.Now:0,0}) {_controller.Name} \"{response}\"");
                    }
                    // Validate runs on every pass, including with null or empty reads.
                    var handshakeResult = _handshakeValidator.Validate(response, _versionNumber, randNumber);
                    if (handshakeResult.complete)
                    {
                        if (!handshakeResult.versionMatch)
                        {
                            Utils.Log("Handshake Bad Version");
                            callbacks.OnHandshakeWrongVersion(_controller, handshakeResult.version);
                            _handshakeSuccess = false;
                            return;
                        }
                        else if (!handshakeResult.acceptingCommands)
                        {
                            Utils.Log("Handshake Listen Only");
                            callbacks.OnHandshakeListenOnly(_controller, handshakeResult.version);
                            _handshakeSuccess = false;
                            return;
                        }
                        Utils.Log("Handshake Successful");
                        callbacks.OnHandshakeSuccessful(_controller, handshakeResult.version);
                        _handshakeSuccess = true;
                        return;
                    }

                    if (SerialTime.Now > handshakeStartTime + 6000)
                    {
                        throw new HandshakeTimeoutException();
                    }
                    else if (SerialTime.Now > lastRequestSentTime + 2000)
                    {
                        _bridge.SendCommand(new Command.RequestHandshake(_controller, randNumber), true);
                        lastRequestSentTime = SerialTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when something was sent. With a pending command, it either throws
        /// CommandUndeliverableException once the command has expired or increments RetryCount and
        /// resends it with the safe flag true. Otherwise it takes the controller's next command,
        /// returning false if there is none, and records it as pending before sending it with the
        /// safe flag false. A TimeoutException from sending becomes CommandUndeliverableException,
        /// which ends the run as a fatal error. For example, three HASH_FAIL replies give retries 1
        /// to 3, and a fourth makes IsExpired true and throws.
        /// </summary>
        private bool Transmit(ISerialControllerCallbacks callbacks)
        {
            if (_pendingCommand != null)
            {
                if (_pendingCommand.IsExpired)
                {
                    var expiredCommand = _pendingCommand;
                    _pendingCommand = null;
                    Utils.Log($"ERR: Command failed hash checks after {expiredCommand.RetryCount} retries");

                    throw new CommandUndeliverableException(expiredCommand.Command, $"Command failed hash checks after {expiredCommand.RetryCount} retries");
                }
                else
                {
                    //Command Conversation failed. Try again
                    _pendingCommand.RetryCount++;
                    try
                    {
                        _bridge.SendCommand(_pendingCommand.Command, _pendingCommand.RetryCount >= 1);
                        return true;
                    }
                    catch (TimeoutException)
                    {
                        Utils.Log("ERR: Attempting to send Command timed out " + _pendingCommand.Command?.ToString());
                        throw new CommandUndeliverableException(_pendingCommand.Command, "Attempting to send Command timed out" + _pendingCommand.Command?.ToString());
                    }

                }
            }
            else
            {
                //Try to send a new command
                var command = _controller.GetNextCommand();
                if (command == null) { return false; }
                
                _pendingCommand = new PendingCommand(command, SerialTime.Now);
                try
                {
                    _bridge.SendCommand(command, false);
                    return true;
                }
                catch (TimeoutException)
                {
                    Utils.Log("ERR: Attempting to send Command timed out");
                    throw new CommandUndeliverableException(command, "Attempting to send Command timed out");
                }
            }
        }

        /// <summary>
        /// CheckResponse matches these prefixes at the start of each device line.
        /// </summary>
        static readonly string ERROR = "err";
        static readonly string HASH_FAILED = "HASH_FAIL";
        static readonly string BOOT_MESSAGE = "BOOT";

        /// <summary>
        /// Carries what a bridge needs, plus a PortName used in logs and in the stop callback; the
        /// network variant reports its port number as text, for example 5000 as "5000".
        /// </summary>
        private interface BridgeStartArguments
        {
            string PortName();
        }

        private class BridgeStartArguments_Serial : BridgeStartArguments
        {
            public string portName;
            public int baudRate;

            public BridgeStartArguments_Serial(string portName, int baudRate)
            {
                this.portName = portName;
                this.baudRate = baudRate;
            }

            public string PortName()
            {
                return portName;
            }
        }

        private class BridgeStartArguments_Network : BridgeStartArguments
        {
            public int networkPort;

            public BridgeStartArguments_Network(int networkPort)
            {
                this.networkPort = networkPort;
            }

            public string PortName()
            {
                return $"{networkPort}";
            }
        }
    }
}
