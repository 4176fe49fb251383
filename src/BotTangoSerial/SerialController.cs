using System;
using System.Collections.Generic;

namespace BotTangoSerial
{
    /// <summary>
    /// One hardware driver: its effectors, the commands waiting for it, and the loop thread that
    /// sends them. The main thread adds and removes while the loop thread takes, so the shared
    /// lists are locked.
    /// </summary>
    public class SerialController
    {
        private readonly Func<string> controllerName;
        private readonly SerialControllerLoop loop;
        private readonly List<ISerialEffector> effectors = new List<ISerialEffector>();
        private readonly Queue<Command> priorityCommands = new Queue<Command>();

        public SerialController(Func<string> controllerName)
        {
            this.controllerName = controllerName;
            loop = new SerialControllerLoop(this);
        }

        public string Name { get { return controllerName(); } }

        /// <summary>
        /// SerialTime of the last time sync sent; timed commands are sent relative to it.
        /// </summary>
        public long LastSyncTimeInMS { get; set; }

        /// <summary>
        /// How the driver takes movement values; the owner of the controller sets it from the
        /// driver's settings.
        /// </summary>
        public DriverSignalPrecision SignalPrecision { get; set; }

        public bool IsStarted { get { return loop.IsStarted; } }
        public bool IsOpen { get { return loop.HasOpenBridge; } }
        public string Port { get { return loop.Port; } }

        /// <summary>
        /// A new start meets a device that holds no effectors (the last stop deregistered them all),
        /// so the effectors are registered again as after a reset.
        /// </summary>
        public void Start(string portName, int baudRate, string versionNumber, ISerialControllerCallbacks callbacks)
        {
            HandleDeviceReset();
            loop.Start(portName, baudRate, versionNumber, callbacks);
        }

        public void Start(int networkPort, string versionNumber, ISerialControllerCallbacks callbacks)
        {
            HandleDeviceReset();
            loop.Start(networkPort, versionNumber, callbacks);
        }

        public void Stop()
        {
            loop.Stop();
        }

        public void StopImmediate()
        {
            loop.StopImmediate();
        }

        /// <summary>
        /// Priority commands go before any effector's; an equal command already waiting is not
        /// added again.
        /// </summary>
        public void AddPriorityCommand(Command command)
        {
            lock (priorityCommands)
            {
                if (!priorityCommands.Contains(command))
                {
                    priorityCommands.Enqueue(command);
                }
            }
        }

        /// <summary>
        /// The next command to send: a priority command, else the command of the effector whose
        /// next command starts earliest; null when nothing waits.
        /// </summary>
        public Command GetNextCommand()
        {
            lock (priorityCommands)
            {
                if (priorityCommands.Count > 0)
                {
                    return priorityCommands.Dequeue();
                }
            }
            lock (effectors)
            {
                ISerialEffector next = null;
                TimeRange nextRange = null;
                foreach (ISerialEffector effector in effectors)
                {
                    TimeRange range = effector.GetHighestPriorityCommand();
                    if (range != null && (nextRange == null || range.StartTime < nextRange.StartTime))
                    {
                        next = effector;
                        nextRange = range;
                    }
                }
                return next?.PopHighestPriorityCommand();
            }
        }

        /// <summary>
        /// The device has forgotten its effectors: what waited for it is dropped and each started
        /// effector queues its register command again. The loop syncs time itself.
        /// </summary>
        public void HandleDeviceReset()
        {
            lock (priorityCommands)
            {
                priorityCommands.Clear();
            }
            lock (effectors)
            {
                foreach (ISerialEffector effector in effectors)
                {
                    effector.Invalidate();
                }
            }
        }

        /// <summary>
        /// Throws when the loop and its port disagree: started without an open port, or stopped with
        /// one still open.
        /// </summary>
        public void SanityCheckState()
        {
            Utils.AssertThat(IsStarted == IsOpen, Name + (IsStarted ? " is started without an open port" : " is stopped with an open port"));
        }

        /// <summary>
        /// Drops every effector's queued curves and tells the device to clear all of its curves.
        /// </summary>
        public void ClearAllEffectorCurves()
        {
            lock (effectors)
            {
                foreach (ISerialEffector effector in effectors)
                {
                    effector.ClearAllCurves(false);
                }
            }
            AddPriorityCommand(new Command.ClearAllCurves(this));
        }

        public ISerialEffector AddEventCaster(ISerialHardwareConfiguration configuration)
        {
            return AddEffector(configuration);
        }

        public ISerialEffector AddMotor(ISerialHardwareConfiguration configuration)
        {
            return AddEffector(configuration);
        }

        private ISerialEffector AddEffector(ISerialHardwareConfiguration configuration)
        {
            var effector = new SerialEffector(this, configuration);
            lock (effectors)
            {
                effectors.Add(effector);
            }
            return effector;
        }

        /// <summary>
        /// Stops the effector and sends what that queues (its deregister command, if the device
        /// holds it) ahead of everything else, since the effector is no longer asked.
        /// </summary>
        public void RemoveEffector(ISerialEffector effector)
        {
            lock (effectors)
            {
                effectors.Remove(effector);
            }
            effector.Stop();
            while (effector.GetHighestPriorityCommand() != null)
            {
                AddPriorityCommand(effector.PopHighestPriorityCommand());
            }
        }

        public List<ISerialEffector> GetAllEffectors()
        {
            lock (effectors)
            {
                return new List<ISerialEffector>(effectors);
            }
        }
    }
}
