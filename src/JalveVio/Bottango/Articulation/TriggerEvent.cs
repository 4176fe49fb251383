using BotTangoSerial;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// An effector on the driver board that fires an event, known there by the identifier the
    /// user set.
    /// </summary>
    public class TriggerEvent : EffectorPart, IAnimatable
    {
        public string identifier;
        private TriggerEventDriver driver;

        public TriggerEvent(string name, string identifier) : base(name)
        {
            this.identifier = identifier;
            driver = new TriggerEventDriver(this);
        }

        public IAnimatableDriver GetAnimatableDriver()
        {
            return driver;
        }

        public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
        {
            return new TriggerAnimationTrack(this, parentClip);
        }

        /// <summary>
        /// A trigger map fires the event live.
        /// </summary>
        public ILiveControlMap CreateNewControlMap()
        {
            ControlMap_Trigger map = new ControlMap_Trigger();
            map.InitAsNew(this);
            return map;
        }

        public override string GetSerialIdentifier()
        {
            return identifier;
        }

        public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
        {
            return new TriggerEventCasterHardwareConfiguration(identifier);
        }

        public override float? GetMaxNormalizedMovementPerSecond()
        {
            return null;
        }
    }
}
