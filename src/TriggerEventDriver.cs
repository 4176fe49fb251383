using JalveVio.Bottango.Articulation;
using BotTangoSerial;

/// <summary>
/// Drives a trigger event. A trigger has no state to rest in, so it has no home, minimum or
/// maximum target (a jog home does not fire it).
/// </summary>
public class TriggerEventDriver : EventCasterDriver
{
    public TriggerEventDriver(TriggerEvent triggerEvent) : base(triggerEvent)
    {
    }

    public override IAnimatableDriverTarget GetHomeTarget()
    {
        return null;
    }

    public override IAnimatableDriverTarget GetMinimumTarget()
    {
        return null;
    }

    public override IAnimatableDriverTarget GetMaximumTarget()
    {
        return null;
    }

    public override ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        return new TriggerCurve((movementCurve as TriggerEffectorMovementCurve).timeInSeconds);
    }
}
