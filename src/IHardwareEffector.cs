/*
 * Contract for an effector backed by device hardware. It exposes its serial effector and
 * identifier, registers and deregisters with a SerialController, checks collisions with other
 * effectors, reports its status, and builds a hardware configuration with an optional override
 * start target.
 */
using BotTangoSerial;

public interface IHardwareEffector
{
    ISerialEffector GetSerialEffector();
    void RegisterWithSerialController(BotTangoSerial.SerialController controller);
    void DeregisterWithSerialController();
    bool CollidesWithEffector(IHardwareEffector otherEffector);
    string GetSerialIdentifier();
    EffectorStatus GetEffectorStatus();
    string GetName();
    ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(
        IAnimatableDriverTarget overrideStartingTarget = null);
    float? GetMaxNormalizedMovementPerSecond();
}
