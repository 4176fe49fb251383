using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using BotTangoSerial;

/// <summary>
/// Drives an event caster part (on/off, trigger, colour): it keeps the target last expressed,
/// which is what the view shows, changes at once, and hands its curves to the part's effector.
/// </summary>
public abstract class EventCasterDriver : IAnimatableDriver
{
    protected EffectorPart part;
    protected IAnimatableDriverTarget lastExpressedTarget;

    public EventCasterDriver(EffectorPart part)
    {
        this.part = part;
    }

    public abstract IAnimatableDriverTarget GetHomeTarget();
    public abstract IAnimatableDriverTarget GetMinimumTarget();
    public abstract IAnimatableDriverTarget GetMaximumTarget();
    public abstract ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve);

    public IAnimatable GetAnimatable()
    {
        return part as IAnimatable;
    }

    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        lastExpressedTarget = driverTarget;
    }

    /// <summary>
    /// The home target until one is expressed; callers get a clone.
    /// </summary>
    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return (lastExpressedTarget ?? GetHomeTarget())?.Clone();
    }

    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    /// <summary>
    /// A copy of the curve with the part as its only effector.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        IMovementCurve curve = movementCurve.Clone();
        curve.GetHardwareEffectors().Clear();
        curve.GetHardwareEffectors().Add(part);
        return new List<IMovementCurve> { curve };
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        return new List<IAnimatable>();
    }

    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget>();
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        return new List<IHardwareEffector> { part };
    }
}
