using System.Collections.Generic;

namespace BotTangoSerial
{
    /// <summary>
    /// The effector a controller hands out: queues its register, deregister and other commands, and
    /// its curves in time order, until the controller's loop thread takes them. The main thread adds
    /// while the loop thread takes, so every member locks.
    /// </summary>
    internal class SerialEffector : ISerialEffector
    {
        private readonly SerialController controller;
        private readonly object sync = new object();
        private readonly Queue<Command> commands = new Queue<Command>();
        // Curves in milliseconds of SerialTime, ordered by start time.
        private readonly List<ISerialCurve> curves = new List<ISerialCurve>();
        private ISerialHardwareConfiguration configuration;
        private bool started;
        private Command registerCommand;
        private Command deregisterCommand;
        // Whether the device holds this effector, as far as the commands taken so far tell.
        private bool registered;

        public SerialEffector(SerialController controller, ISerialHardwareConfiguration configuration)
        {
            this.controller = controller;
            this.configuration = configuration;
        }

        public ISerialHardwareConfiguration HardwareConfiguration
        {
            get
            {
                lock (sync)
                {
                    return configuration;
                }
            }
        }

        public void SetHardwareConfiguration(ISerialHardwareConfiguration configuration)
        {
            lock (sync)
            {
                this.configuration = configuration;
            }
        }

        public void Start()
        {
            lock (sync)
            {
                started = true;
                QueueRegister();
            }
        }

        /// <summary>
        /// Drops whatever is queued; the device is told to deregister only if it was registered.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                started = false;
                commands.Clear();
                curves.Clear();
                if (registered)
                {
                    deregisterCommand = configuration.GetDeregisterCommand(controller);
                    commands.Enqueue(deregisterCommand);
                }
            }
        }

        public void ManualResync(int syncValue)
        {
            lock (sync)
            {
                commands.Enqueue(new Command.ManualResyncMotor(controller, configuration.GetIdentifier(), syncValue));
            }
        }

        /// <summary>
        /// The curve's times count from now; it is kept in milliseconds of SerialTime, after the
        /// queued curves that start no later.
        /// </summary>
        public void AddCurve(ISerialCurve curve)
        {
            ISerialCurve timedCurve = curve.CloneWithMSRelativeToStartTime(SerialTime.Now);
            lock (sync)
            {
                int index = curves.FindIndex(c => c.StartTime > timedCurve.StartTime);
                curves.Insert(index < 0 ? curves.Count : index, timedCurve);
            }
        }

        /// <summary>
        /// The device is told only when this effector is started, so it knows the identifier.
        /// </summary>
        public void ClearAllCurves(bool alsoClearOnDevice = true)
        {
            lock (sync)
            {
                curves.Clear();
                if (alsoClearOnDevice && started)
                {
                    commands.Enqueue(new Command.ClearEffectorCurves(controller, configuration.GetIdentifier()));
                }
            }
        }

        /// <summary>
        /// The device has lost its effectors: anything queued for it is dropped, and a started
        /// effector queues its register command again. Queued curves stay.
        /// </summary>
        public void Invalidate()
        {
            lock (sync)
            {
                commands.Clear();
                registered = false;
                if (started)
                {
                    QueueRegister();
                }
            }
        }

        /// <summary>
        /// Queued commands come before any curve; otherwise the first curve's times, or null when
        /// there is nothing to send.
        /// </summary>
        public TimeRange GetHighestPriorityCommand()
        {
            lock (sync)
            {
                if (commands.Count > 0)
                {
                    return new TimeRange(float.MinValue, float.MinValue);
                }
                return curves.Count > 0 ? new TimeRange(curves[0].StartTime, curves[0].EndTime) : null;
            }
        }

        /// <summary>
        /// A curve already due may go out as an instant command.
        /// </summary>
        public Command PopHighestPriorityCommand()
        {
            lock (sync)
            {
                if (commands.Count > 0)
                {
                    Command command = commands.Dequeue();
                    if (ReferenceEquals(command, registerCommand) || ReferenceEquals(command, deregisterCommand))
                    {
                        registered = ReferenceEquals(command, registerCommand);
                    }
                    return command;
                }
                if (curves.Count == 0)
                {
                    return null;
                }
                ISerialCurve curve = curves[0];
                curves.RemoveAt(0);
                return curve.GetSetCurveCommand(controller, configuration.GetIdentifier(), true, curve.StartTime <= SerialTime.Now);
            }
        }

        private void QueueRegister()
        {
            registerCommand = configuration.GetRegisterCommand(controller);
            commands.Enqueue(registerCommand);
        }
    }
}
