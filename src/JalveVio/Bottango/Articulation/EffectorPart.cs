using BotTangoSerial;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A part that is hardware on a serial controller. It is listed under one controller at a time;
    /// set live, it adds its effector to that controller, which registers it on the board and sends
    /// it the curves its movements make.
    /// </summary>
    public abstract class EffectorPart : Part, IHardwareEffector
    {
        public SerialController serialController { get; private set; }
        public bool live { get; private set; }
        protected ISerialEffector serialEffector;

        public EffectorPart(string name) : base(name)
        {
        }

        public abstract string GetSerialIdentifier();
        public abstract ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null);
        public abstract float? GetMaxNormalizedMovementPerSecond();

        public ISerialEffector GetSerialEffector()
        {
            return serialEffector;
        }

        /// <summary>
        /// Leaves any previous controller first.
        /// </summary>
        public void RegisterWithSerialController(SerialController controller)
        {
            DeregisterWithSerialController();
            serialController = controller;
            SerialCommsManager.Instance.controllerMetaData[controller].AddEffector(this);
        }

        public void DeregisterWithSerialController()
        {
            if (serialController == null)
            {
                return;
            }
            SetLive(false);
            SerialCommsManager.Instance.controllerMetaData[serialController].RemoveEffector(this);
            serialController = null;
        }

        /// <summary>
        /// Only a change acts; a part stays off while another effector on its controller collides
        /// with it.
        /// </summary>
        public void SetLive(bool live)
        {
            if (serialController == null || live == this.live)
            {
                return;
            }
            if (live)
            {
                foreach (IHardwareEffector otherEffector in SerialCommsManager.Instance.controllerMetaData[serialController].Effectors)
                {
                    if (otherEffector.CollidesWithEffector(this))
                    {
                        return;
                    }
                }
                CreateSerialEffector();
            }
            else
            {
                serialController.RemoveEffector(serialEffector);
                serialEffector = null;
            }
            this.live = live;
        }

        protected virtual void CreateSerialEffector()
        {
            serialEffector = serialController.AddEventCaster(GenerateSerialHardwareConfiguration());
            serialEffector.Start();
        }

        /// <summary>
        /// Two effectors collide when they have the same identifier on the device.
        /// </summary>
        public bool CollidesWithEffector(IHardwareEffector otherEffector)
        {
            return otherEffector != this && otherEffector.GetSerialIdentifier() == GetSerialIdentifier();
        }

        /// <summary>
        /// Checks run from broadest to narrowest: not on a controller, master link off, controller
        /// disabled or disconnected, then this part not live.
        /// </summary>
        public virtual EffectorStatus GetEffectorStatus()
        {
            if (serialController == null)
            {
                return EffectorStatus.EffectorNotLive;
            }
            if (!SerialCommsManager.Instance.live)
            {
                return EffectorStatus.MasterNotLive;
            }
            SerialControllerMetaData metaData = SerialCommsManager.Instance.controllerMetaData[serialController];
            if (metaData.Disabled || metaData.Status != SerialControllerStatus.Connected)
            {
                return EffectorStatus.DriverNotLive;
            }
            return live ? EffectorStatus.LiveAndSynced : EffectorStatus.EffectorNotLive;
        }

        public string GetName()
        {
            return Name;
        }
    }
}
