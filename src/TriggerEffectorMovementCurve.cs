using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// MovementCurve for points in time where we want an effector to 'start' such as a tank tread motor.
/// This is necessary to support openLoop trigger effector (tank tread motors), 
/// which 1) don't have a position to use for movementcurves normally
/// 2) need to send variable data, do to different motor speeds for different parent speeds
/// </summary>
public class TriggerEffectorMovementCurve : IMovementCurve
{
    public float timeInSeconds;
    /// <summary>
    /// Guards the view so the trigger is expressed at most once per instance; nothing here clears
    /// it.
    /// </summary>
    bool expressed = false;
    
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    /// <param name="animatableDriver">The animatableDriver driving this effector</param>
    /// <param name="timeInSeconds">the time in seconds at which this effector should start</param>
    /// <param name="hardwareEffectors">initial hardwareEffectors. Empty list if null</param>
    public TriggerEffectorMovementCurve(IAnimatableDriver animatableDriver, float timeInSeconds, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.timeInSeconds = timeInSeconds;

        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }

    public IMovementCurve Clone()
    {
        List<IHardwareEffector> cloneHardwareEffectorList = null;
        if (hardwareEffectors != null)
        {
            cloneHardwareEffectorList = new List<IHardwareEffector>();
            cloneHardwareEffectorList.AddRange(hardwareEffectors);
        }
        return new TriggerEffectorMovementCurve(animatableDriver, timeInSeconds, cloneHardwareEffectorList);
    }

    /// <summary>
    /// Each effector with a serial side receives its own converted curve; effectors without one are
    /// skipped.
    /// </summary>
    public void TryEnqueueHardwareRequests()
    {
        foreach (IHardwareEffector hardwareEffector in hardwareEffectors)
        {
            // Checked inside the loop, so with no effectors a missing driver is not reported.
            if (animatableDriver == null)
            {
                Debug.LogError("Unable to convert trigger curve to serial curve, No driver");
                return;
            }

            BotTangoSerial.ISerialEffector serialEff = hardwareEffector.GetSerialEffector();
            if (serialEff != null)
            {
                serialEff.AddCurve(animatableDriver.ConvertMovementCurveToSerialCurve(this));
            }
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        float timeInSec = playbackTimeInMS / 1000f;
        // Fires on the first evaluated time at or after the trigger time, so a skipped frame still
        // triggers.
        if (timeInSeconds <= timeInSec && !expressed)
        {
            animatableDriver.ExpressTarget(new TriggerDriverTarget(animatableDriver));
            expressed = true;
        }
    }

    /// <summary>
    /// Ensures the trigger is expressed even if playback never reached its time.
    /// </summary>
    public void FinishForView()
    {
        if (!expressed)
        {
            animatableDriver.ExpressTarget(new TriggerDriverTarget(animatableDriver));
            expressed = true;
        }
    }

    /// <summary>
    /// Start inclusive, end exclusive, so a trigger on a shared boundary belongs to exactly one
    /// range.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        if (timeInSeconds >= endTime)
        {
            return false;
        }
        if (timeInSeconds < startTime)
        {
            return false;
        }
        return true;
    }    

    public long GetDurrationInMS()
    {
        return 0;
    }

    public long GetStartTimeInMS()
    {
        // Truncated toward zero, e.g. 1.0166 s gives 1016 ms.
        return (long)(timeInSeconds * 1000f);
    }

    public void OffsetStartTimeInMS(long offset)
    {
        timeInSeconds += offset / 1000f;
    }

    public float GetStartTimeInSeconds()
    {
        return timeInSeconds;
    }

    public float GetDurrationInSeconds()
    {
        return 0;
    }

    /// <summary>
    /// Only shifts the time; a trigger outside the range is not removed here.
    /// </summary>
    public void Trim(float startTime, float endTime, bool offsetStartToZero) 
    {
        if (offsetStartToZero)
        {
            timeInSeconds -= startTime;
        }
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return (hardwareEffectors.Count > 0);
    }

    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        // Matches only the millisecond the trigger starts in (as GetStartTimeInMS gives it), so
        // sampling yields the trigger at most at the one sample landing on it.
        if (GetStartTimeInMS() == playbackTimeInMS)
        {
            return new TriggerDriverTarget(animatableDriver);
        }
        return null;
    }

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        List<BotKeyframe> keyframes = new List<BotKeyframe>();

        // Frame is rounded, e.g. 1.03 s at 30 FPS gives frame 31.
        keyframes.Add(new TriggerKeyframe(parentTrack, Mathf.RoundToInt(timeInSeconds * parentTrack.parentClip.FPS)));

        return keyframes;
    }
}
