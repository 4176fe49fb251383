/*
 * Plays a media animation track over a span of milliseconds: at each playback time it asks the
 * track for a driver target and has the animatable's driver express it. Trim cuts the span to a
 * window and can rebase it to start at zero. The cut is stored in workAreaOffset, so later lookups
 * still read the track at its untrimmed time. Hardware effectors receive a serial conversion of
 * the curve when hardware requests are enqueued. ConvertToKeyframes turns the span back into a
 * single media keyframe.
 */
using BotTangoSerial;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class MediaMovementCurve : IMovementCurve
{
    public MediaAnimationTrack mediaAnimationTrack { get; private set; }
    public long startTimeInMS { get; private set; }
    public long durationInMS { get; private set; }

    /// <summary>
    /// Never null after construction, because a null argument becomes an empty list.
    /// </summary>
    List<IHardwareEffector> hardwareEffectors;

    /// <summary>
    /// Seconds added to every playback time before the track lookup. The value accumulates across
    /// trims that use offsetStartToZero.
    /// </summary>
    float workAreaOffset = 0f;

    public MediaMovementCurve(MediaAnimationTrack mediaAnimationTrack, long startTime, long duration, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.mediaAnimationTrack = mediaAnimationTrack;
        this.startTimeInMS = startTime;
        this.durationInMS = duration;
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
        List<IHardwareEffector> clonedEffectors = null;
        if (hardwareEffectors != null)
        {
            clonedEffectors = new List<IHardwareEffector>();
            clonedEffectors.AddRange(hardwareEffectors);
        }
        return new MediaMovementCurve(mediaAnimationTrack, startTimeInMS, durationInMS, clonedEffectors);
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        // Before the curve's start nothing is expressed. For example, with an offset of 2 s, a
        // playback time of 500 ms reads the track at 2.5 s.
        if(playbackTimeInMS >= GetStartTimeInMS())
        {
            long currentTimeMS = playbackTimeInMS + Convert.ToInt64(workAreaOffset * 1000);
            IAnimatableDriverTarget mediaTarget = mediaAnimationTrack.GetDriverTarget((currentTimeMS) / 1000f);
            if (mediaTarget != null)
            {
                mediaAnimationTrack.animatable.GetAnimatableDriver().ExpressTarget(mediaTarget);
            }
        }
    }

    public long GetStartTimeInMS()
    {
        return startTimeInMS;
    }
    public float GetStartTimeInSeconds()
    {
        return this.startTimeInMS/1000f;
    }

    public void OffsetStartTimeInMS(long offset)
    {
        startTimeInMS += offset;
    }

    public long GetDurrationInMS()
    {
        return durationInMS;
    }

    public float GetDurrationInSeconds()
    {
        return GetDurrationInMS() / 1000f;
    }

    public void TryEnqueueHardwareRequests()
    {
        foreach (var effector in hardwareEffectors)
        {
            // A missing driver logs once and ends the loop, so the remaining effectors get no
            // curve. Effectors without a serial effector are passed over.
            if (mediaAnimationTrack.GetAnimatableDriver() == null)
            {
                UnityEngine.Debug.LogError("Unable to convert audio curve to impule curve, No driver");
                return;
            }
            if (effector.GetSerialEffector() != null)
                effector.GetSerialEffector().AddCurve(mediaAnimationTrack.GetAnimatableDriver().ConvertMovementCurveToSerialCurve(this));
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    /// <summary>
    /// Times are in seconds. The window's end is exclusive and the curve's end is inclusive: a
    /// curve over 1.0–1.5 s matches a window of 1.5–2 s but not one of 0–1 s.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        float curveStartTime = startTimeInMS / 1000f;
        float curveEndTime = (startTimeInMS + durationInMS) / 1000f;

        if (curveStartTime >= endTime)
            return false;

        if (curveEndTime < startTime)
            return false;
        
        return true;
    }

    /// <summary>
    /// Optionally rebases the start to zero, adding trimStartTime to the lookup offset so the
    /// track is still read at the untrimmed time, then clamps the duration to fit the window.
    /// </summary>
    public void Trim(float trimStartTime, float trimEndTime, bool offsetStartToZero)
    {
        float startTime = startTimeInMS / 1000f;
        float duration = durationInMS / 1000f;
        float endTime = startTime + duration;

        // The window length is taken before rebasing and caps the duration below.
        float workAreaDuration = trimEndTime - trimStartTime;

        if (offsetStartToZero)
        {
            workAreaOffset += trimStartTime;
            startTime -= trimStartTime;
            if(startTime < 0)
            {
                startTime = 0f;
            }

            endTime -= trimStartTime;
            trimEndTime -= trimStartTime;
        }

        if (endTime > trimEndTime)
        {
            // For example, with a window of 2–5 s, a rebased start of 1 s and a rebased end of 4
            // s, the duration becomes 3 - 1 = 2 s.
            duration = trimEndTime - startTime;
        }

        if (duration > workAreaDuration)
        {
            duration = workAreaDuration;
        }

        // Seconds are converted back to whole milliseconds, rounding to the nearest value.
        startTimeInMS = Convert.ToInt64(startTime * 1000f);
        durationInMS = Convert.ToInt64(duration * 1000f);
    }

    public void FinishForView()
    {
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return mediaAnimationTrack.animatable.GetAnimatableDriver();
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors.Count > 0;
    }

    /// <summary>
    /// The same lookup as EvaluateForView, but without checking against the start time.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        long currentTimeMS = playbackTimeInMS + Convert.ToInt64(workAreaOffset * 1000);
        return mediaAnimationTrack.GetDriverTarget((currentTimeMS) / 1000f);
    }

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        List<BotKeyframe> keyframeList = new List<BotKeyframe>();
        // Produces one keyframe at the start frame, which is the start in seconds times FPS,
        // rounded, with the duration in seconds. For example, 1500 ms at 30 FPS lands on frame 45.
        keyframeList.Add(new MediaKeyframe(parentTrack, UnityEngine.Mathf.RoundToInt((startTimeInMS / 1000f) * parentTrack.parentClip.FPS), durationInMS / 1000f));
        return keyframeList;
    }


}
