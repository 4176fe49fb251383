using BotTangoSerial;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// An effector on the driver board that is switched on and off, known there by the
    /// identifier the user set.
    /// </summary>
    public class OnOffEvent : EffectorPart, IAnimatable
    {
        public string identifier;
        private OnOffEventDriver driver;

        public OnOffEvent(string name, string identifier) : base(name)
        {
            this.identifier = identifier;
            driver = new OnOffEventDriver(this);
        }

        public IAnimatableDriver GetAnimatableDriver()
        {
            return driver;
        }

        public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
        {
            return new OnOffAnimationTrack(this, parentClip);
        }

        /// <summary>
        /// An on/off map drives the event live.
        /// </summary>
        public ILiveControlMap CreateNewControlMap()
        {
            ControlMap_OnOff map = new ControlMap_OnOff();
            map.InitAsNew(this);
            return map;
        }

        public override string GetSerialIdentifier()
        {
            return identifier;
        }

        /// <summary>
        /// The effector starts in the current state, or in the given one.
        /// </summary>
        public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
        {
            return new OnOffEventCasterHardwareConfiguration(identifier, ((overrideStartingTarget ?? driver.GetCurrentTarget()) as OnOffDriverTarget).on);
        }

        public override float? GetMaxNormalizedMovementPerSecond()
        {
            return null;
        }
    }
}
