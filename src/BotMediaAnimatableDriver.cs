using System.Collections.Generic;
using BotTangoSerial;

/// <summary>
/// Drives one media effector: its target is the media keyframe playing and the time into it. On
/// hardware the media is a trigger event, sent at the start of each keyframe's curve.
/// </summary>
public abstract class BotMediaAnimatableDriver : IAnimatableDriver
{
    protected BotMediaEffector botMediaEffector;
    protected IAnimatableDriverTarget lastExpressedTarget;

    public BotMediaAnimatableDriver(BotMediaEffector mediaEffector)
    {
        botMediaEffector = mediaEffector;
    }

    public abstract void ExpressTarget(IAnimatableDriverTarget driverTarget);
    public abstract void HandleMute(bool muted);
    public abstract void HandleStop();

    public IAnimatable GetAnimatable()
    {
        return botMediaEffector;
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return lastExpressedTarget ?? GetHomeTarget();
    }

    /// <summary>
    /// Home is no media playing.
    /// </summary>
    public IAnimatableDriverTarget GetHomeTarget()
    {
        return new MediaDriverTarget(this, null, 0f);
    }

    public IAnimatableDriverTarget GetMinimumTarget()
    {
        return new MediaDriverTarget(this, null, 0f);
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        return new MediaDriverTarget(this, null, botMediaEffector.length);
    }

    /// <summary>
    /// Media can jump anywhere at once, so no move has a limit.
    /// </summary>
    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return null;
    }

    /// <summary>
    /// A media curve plays as it is, on the effector's hardware when it plays on hardware.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        MediaMovementCurve mediaCurve = movementCurve as MediaMovementCurve;
        return new List<IMovementCurve>
        {
            new MediaMovementCurve(mediaCurve.mediaAnimationTrack, mediaCurve.startTimeInMS, mediaCurve.durationInMS, GetHardwareEffectors(false))
        };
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
        List<IHardwareEffector> effectors = new List<IHardwareEffector>();
        if (botMediaEffector.playOnHardware)
        {
            effectors.Add(botMediaEffector);
        }
        return effectors;
    }

    /// <summary>
    /// The media starts on the hardware at the curve's start.
    /// </summary>
    public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        return new TriggerCurve(movementCurve.GetStartTimeInSeconds());
    }
}
