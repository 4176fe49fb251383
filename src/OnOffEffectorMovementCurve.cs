/*
 * Represents one switch of an on/off effector to a fixed state at a single point in time, with
 * zero duration. Playback expresses an OnOffDriverTarget once the play time reaches the switch
 * time. Sampling returns that target from the switch millisecond onward. Export turns the switch
 * into one keyframe, or into one serial curve per hardware effector. The start time is the only
 * value that moves, through offsets and trims.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class OnOffEffectorMovementCurve : IMovementCurve
{
    public bool on;
    public float timeInSeconds;
    /// <summary>
    /// Set once the target has been expressed to the driver, so EvaluateForView and FinishForView
    /// send it at most once for this instance; a Clone starts with it false.
    /// </summary>
    bool expressed = false;

    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    /// <param name="animatableDriver">The animatableDriver driving this effector</param>
    /// <param name="on">In the present implementation, this boolean is the target destination</param>
    /// <param name="timeInSeconds">the time in seconds at which this effector should start</param>
    /// <param name="hardwareEffectors">initial hardwareEffectors. Empty list if null</param>
    public OnOffEffectorMovementCurve(IAnimatableDriver animatableDriver, bool on, float timeInSeconds, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.on = on;
        this.timeInSeconds = timeInSeconds;

        // A null list becomes an empty one, so HasHardwareEffectors and the loop in
        // TryEnqueueHardwareRequests can use Count and foreach without a null check.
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
            // The clone gets its own list holding the same effector objects, so adding or removing
            // effectors on one curve leaves the other's list unchanged.
            cloneHardwareEffectorList = new List<IHardwareEffector>();
            cloneHardwareEffectorList.AddRange(hardwareEffectors);
        }
        return new OnOffEffectorMovementCurve(animatableDriver, on, timeInSeconds,cloneHardwareEffectorList);
    }

    public void TryEnqueueHardwareRequests()
    {
        foreach (IHardwareEffector hardwareEffector in hardwareEffectors)
        {
            if (animatableDriver == null)
            {
                Debug.LogError("Unable to convert trigger curve to serial curve, No driver");
                return;
            }

            BotTangoSerial.ISerialEffector serialEff = hardwareEffector.GetSerialEffector();
            if(serialEff != null)
            {
                // Each effector that has a serial side gets its own curve converted by the driver.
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
        // The <= test fires on the first evaluation at or after the switch time, so playback that
        // jumps past the switch still fires it. For example, a switch at 2.0 s fires at 2000 ms or
        // at any later time.
        if (timeInSeconds <= timeInSec && !expressed)
        {
            animatableDriver.ExpressTarget(new OnOffDriverTarget(animatableDriver, on));
            expressed = true;
        }
    }

    public void FinishForView()
    {
        if (!expressed)
        {
            animatableDriver.ExpressTarget(new OnOffDriverTarget(animatableDriver, on));
            expressed = true;
        }
    }

    public bool FallsInRange(float startTime, float endTime)
    {
        // The range is half-open: with startTime 1 and endTime 2, a switch at 1.0 counts and one
        // at 2.0 does not.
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

    public float GetDurrationInSeconds()
    {
        return 0;
    }

    public float GetStartTimeInSeconds()
    {
        return timeInSeconds;
    }

    public long GetStartTimeInMS()
    {
        // The cast truncates, so 1.2345 s gives 1234 ms.
        return (long)(timeInSeconds * 1000f);
    }

    public void OffsetStartTimeInMS(long offset)
    {
        timeInSeconds += offset / 1000f;
    }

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
        // Unlike the trigger, the state holds from the millisecond of the switch onward, so every
        // later sample returns it.
        if(GetStartTimeInMS() <= playbackTimeInMS)
        {
            return new OnOffDriverTarget(animatableDriver, on);
        }
        return null;    }

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        List<BotKeyframe> keyframes = new List<BotKeyframe>();
        // The frame is the switch time times the clip's frames per second, rounded, e.g. 1.5 s at
        // 30 FPS gives frame 45.
        keyframes.Add(new OnOffKeyframe(parentTrack, Mathf.RoundToInt(timeInSeconds * parentTrack.parentClip.FPS), on));

        return keyframes;
    }
}
