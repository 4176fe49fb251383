using BotTangoSerial;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A part that is hardware on a serial controller.
    /// </summary>
    public abstract class EffectorPart : Part, IHardwareEffector
    {
        public abstract ISerialEffector GetSerialEffector();
        public abstract void RegisterWithSerialController(SerialController controller);
        public abstract void DeregisterWithSerialController();
        public abstract bool CollidesWithEffector(IHardwareEffector otherEffector);
        public abstract string GetSerialIdentifier();
        public abstract EffectorStatus GetEffectorStatus();
        public abstract ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null);
        public abstract float? GetMaxNormalizedMovementPerSecond();

        public string GetName()
        {
            return Name;
        }
    }
}
