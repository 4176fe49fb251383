using BotTangoSerial;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A servo on a pin of the driver board. Its movement is normalized, 0 at minSignal and 1 at
    /// maxSignal; it moves at most maxSignalPerSecond. It is synchronized while its position on the
    /// hardware is known to match the program's: from the time it registers with its current
    /// position until its driver stops.
    /// </summary>
    public class Motor : EffectorPart, IAnimatable
    {
        public int pin;
        public int minSignal;
        public int maxSignal;
        public int maxSignalPerSecond;
        public int homeSignal;
        /// <summary>
        /// Jogs run at this fraction of the fastest speed.
        /// </summary>
        public float JogSpeedMultiplier = 1f;

        public bool synchronized { get; private set; }

        private DirectMotorDriver driver;

        public Motor(string name, int pin, int minSignal, int maxSignal, int maxSignalPerSecond, int homeSignal) : base(name)
        {
            this.pin = pin;
            this.minSignal = minSignal;
            this.maxSignal = maxSignal;
            this.maxSignalPerSecond = maxSignalPerSecond;
            this.homeSignal = homeSignal;
            driver = new DirectMotorDriver(this, GetHomeMovement());
        }

        public void SetSynchronized(bool synchronized)
        {
            this.synchronized = synchronized;
        }

        public float GetHomeMovement()
        {
            return Mathf.InverseLerp(minSignal, maxSignal, homeSignal);
        }

        public IAnimatableDriver GetAnimatableDriver()
        {
            return driver;
        }

        public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
        {
            return new MovementAnimationTrack(this, parentClip);
        }

        /// <summary>
        /// A movement map drives the motor live.
        /// </summary>
        public ILiveControlMap CreateNewControlMap()
        {
            ControlMap_Movement map = new ControlMap_Movement();
            map.InitAsNew(this);
            return map;
        }

        public override string GetSerialIdentifier()
        {
            return pin.ToString();
        }

        /// <summary>
        /// The servo starts at the current movement, or at the given one.
        /// </summary>
        public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
        {
            MovementDriverTarget start = (overrideStartingTarget ?? driver.GetCurrentTarget()) as MovementDriverTarget;
            int startSignal = Mathf.RoundToInt(Mathf.Lerp(minSignal, maxSignal, start.targetMovement));
            return new PinServoHardwareConfiguration(pin, minSignal, maxSignal, maxSignalPerSecond, startSignal);
        }

        public override float? GetMaxNormalizedMovementPerSecond()
        {
            return (float)maxSignalPerSecond / (maxSignal - minSignal);
        }

        /// <summary>
        /// The register command carries the current position, so the motor is then synchronized.
        /// </summary>
        protected override void CreateSerialEffector()
        {
            serialEffector = serialController.AddMotor(GenerateSerialHardwareConfiguration());
            serialEffector.Start();
            SetSynchronized(true);
        }

        public override EffectorStatus GetEffectorStatus()
        {
            EffectorStatus status = base.GetEffectorStatus();
            return status == EffectorStatus.LiveAndSynced && !synchronized ? EffectorStatus.LiveAndDesynced : status;
        }
    }
}
