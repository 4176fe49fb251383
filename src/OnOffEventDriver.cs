/*
 * Maps the on/off event's home, minimum and maximum to off, off and on targets, and turns its
 * movement curves into serial curves that carry a time and an on flag.
 */
using JalveVio.Bottango.Articulation;
using BotTangoSerial;

/// <summary>
/// Drives an on/off event: home and minimum are off, maximum is on.
/// </summary>
public class OnOffEventDriver : EventCasterDriver
{
    public OnOffEventDriver(OnOffEvent onOffEvent) : base(onOffEvent)
    {
    }

    public override IAnimatableDriverTarget GetHomeTarget()
    {
        return new OnOffDriverTarget(this, false);
    }

    public override IAnimatableDriverTarget GetMinimumTarget()
    {
        return new OnOffDriverTarget(this, false);
    }

    public override IAnimatableDriverTarget GetMaximumTarget()
    {
        return new OnOffDriverTarget(this, true);
    }

    public override ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        OnOffEffectorMovementCurve curve = movementCurve as OnOffEffectorMovementCurve;
        // Expects an OnOffEffectorMovementCurve: the as-cast yields null for any other curve type,
        // so only that type should arrive here.
        return new OnOffCurve(curve.timeInSeconds, curve.on);
    }
}
