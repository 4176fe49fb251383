/*
 * Implements IHardwareEffector with fixed answers. It keeps itself listed in the metadata that
 * SerialCommsManager holds for one SerialController: registering first leaves any earlier
 * controller, then records and joins the new one.
 */
using BotTangoSerial;

/// <summary>
/// A hardware effector as a part holds one: listed under one driver at a time.
/// </summary>
public class TestEffector : IHardwareEffector
{
    public SerialController controller;

    public void RegisterWithSerialController(SerialController controller)
    {
        // Leaving first keeps the effector out of the old controller's list when it moves to
        // another.
        DeregisterWithSerialController();
        this.controller = controller;
        SerialCommsManager.Instance.controllerMetaData[controller].AddEffector(this);
    }

    public void DeregisterWithSerialController()
    {
        // Deregistering when no controller is set does nothing.
        if (controller != null)
        {
            SerialCommsManager.Instance.controllerMetaData[controller].RemoveEffector(this);
            controller = null;
        }
    }

    public ISerialEffector GetSerialEffector() => null;
    public bool CollidesWithEffector(IHardwareEffector otherEffector) => false;
    public string GetSerialIdentifier() => "test";
    public EffectorStatus GetEffectorStatus() => EffectorStatus.LiveAndSynced;
    public string GetName() => "Test";
    public ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null) => null;
    public float? GetMaxNormalizedMovementPerSecond() => null;
}
