using System.Collections.Generic;
using BotTangoSerial;

/// <summary>
/// Drives one media effector: its target is the media keyframe playing and the time into it. In
/// the view it plays, pauses and seeks the effector as the keyframe changes; on hardware the media
/// is a trigger event, sent at the start of each keyframe's curve.
/// </summary>
public class BotMediaAnimatableDriver : IAnimatableDriver
{
    protected BotMediaEffector botMediaEffector;
    protected IAnimatableDriverTarget lastExpressedTarget;
    protected MediaKeyframe playingKeyframe;

    public BotMediaAnimatableDriver(BotMediaEffector mediaEffector)
    {
        botMediaEffector = mediaEffector;
    }

    /// <summary>
    /// Acts only when the keyframe changes: a new keyframe seeks to the target's time into it and
    /// plays, no keyframe pauses. The same keyframe each frame lets the media play on.
    /// </summary>
    public virtual void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        MediaDriverTarget mediaTarget = driverTarget as MediaDriverTarget;
        lastExpressedTarget = driverTarget;
        if (mediaTarget.parentKeyframe != playingKeyframe)
        {
            playingKeyframe = mediaTarget.parentKeyframe;
            if (playingKeyframe != null)
            {
                botMediaEffector.SetPlaybackOffsetFromStart(mediaTarget.timeFromStart);
            }
            UpdatePlayStatus();
        }
    }

    public virtual void HandleMute(bool muted)
    {
        botMediaEffector.GetAudioSource().mute = muted;
    }

    public virtual void HandleStop()
    {
        playingKeyframe = null;
        UpdatePlayStatus();
    }

    /// <summary>
    /// Plays while a keyframe is playing and pauses otherwise.
    /// </summary>
    public virtual void UpdatePlayStatus()
    {
        if (playingKeyframe == null && botMediaEffector.IsPlaying())
        {
            botMediaEffector.Pause();
        }
        else if (playingKeyframe != null && !botMediaEffector.IsPlaying())
        {
            botMediaEffector.Play();
        }
    }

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
