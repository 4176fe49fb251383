/*
 * Evaluates several Bezier curves for one driver together, each curve giving one 0..1 channel, and
 * returns them as a DimensionalMovementDriverTarget. Start, end, duration and range checks read
 * only the first curve. For that reason the constructor logs an error when the other curves'
 * endpoint times differ, but it keeps them anyway. Offsetting and trimming act on every curve.
 * Hardware enqueueing hands the whole object to the driver for conversion once per effector.
 * Conversion to keyframes is refused.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using BotTangoSerial;
using UnityEngine;

//Used for when multiple driver controls a single curve
public class DimensionalCurvedDriverMovementCurve : IMovementCurve
{

    /// <summary>
    /// The caller's list is stored as passed, and the constructor rewrites the endpoints of those
    /// same curve objects. Trim later swaps in a new list.
    /// </summary>
    public List<BezierCurve> bezierCurves;

    public IAnimatableDriver animatableDriver { get; protected set; }

    public List<IHardwareEffector> hardwareEffectors { get; protected set; }


    public DimensionalCurvedDriverMovementCurve(IAnimatableDriver animatableDriver, List<BezierCurve> bezierCurves, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.bezierCurves = bezierCurves;
        this.animatableDriver = animatableDriver;

        //we only round the start and end, which determine duration
        foreach (var curve in bezierCurves)
        {
            curve.Start = new Point(
                (float)Math.Round(curve.Start.X, 3),
                (float)Math.Round(curve.Start.Y, 4));
            curve.End = new Point(
                (float)Math.Round(curve.End.X, 3),
                (float)Math.Round(curve.End.Y, 4));
        }

        // The effectors are copied into a fresh list, so later changes to the caller's list do not
        // show here.
        this.hardwareEffectors = new List<IHardwareEffector>();
        if (hardwareEffectors != null)
            this.hardwareEffectors.AddRange(hardwareEffectors);

        // Each curve's start and end times are compared with the first curve's using
        // Mathf.Approximately. The loop stops at the first mismatch, and the error is only logged.
        // With zero or one curve no check runs.
        if (this.bezierCurves.Count > 1)
        {
            bool anyMismtach = false;
            float totalStart = this.bezierCurves[0].Start.X;
            float totalEnd = this.bezierCurves[0].End.X;
            for (int i = 1; i < bezierCurves.Count; i++)
            {
                if (!Mathf.Approximately(this.bezierCurves[i].Start.X, totalStart) || !Mathf.Approximately(this.bezierCurves[i].End.X, totalEnd))
                {
                    anyMismtach = true;
                    break;
                }
            }
            if (anyMismtach)
            {
                Debug.LogError("Created dimensional movement curve with time mismatched beziers");
            }
        }
    }

    /// <summary>
    /// Before the start this returns null. Inside the span each curve is evaluated and clamped.
    /// Past the end, or for a zero-length span, each curve's clamped End.Y is used. For curves
    /// spanning 1–2 s, 500 ms gives null and 2500 ms gives the end values. An empty list has start
    /// and end 0, so it yields a target with no channels.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        float playbackTimeInSeconds = (playbackTimeInMS / 1000.0f);
        if (playbackTimeInSeconds >= GetStartTimeInSeconds() || GetEndTimeInSeconds() - GetStartTimeInSeconds() <= 0)
        {
            List<float> evaluatedMovements = new List<float>();
            if (GetEndTimeInSeconds() - GetStartTimeInSeconds() > 0 && playbackTimeInSeconds <= GetEndTimeInSeconds())
            {
                foreach (var bezierCurve in bezierCurves)
                {
                    float result = bezierCurve.Evaluate(playbackTimeInSeconds, .001f);
                    result = Mathf.Clamp(result, 0, 1);
                    evaluatedMovements.Add(result);
                }
            }
            else
            {
                foreach (var bezierCurve in bezierCurves)
                {
                    float result = bezierCurve.End.Y;
                    result = Mathf.Clamp(result, 0, 1);
                    evaluatedMovements.Add(result);
                }
            }
            List<MovementDriverTarget> targets = new List<MovementDriverTarget>();
            foreach (var result in evaluatedMovements)
            {
                targets.Add(new MovementDriverTarget(animatableDriver, result));
            }
            return new DimensionalMovementDriverTarget(animatableDriver, targets);
        }
        return null;
    }

    //assumes matched time for each curve
    public void EvaluateForView(long playbackTimeInMS)
    {
        if(playbackTimeInMS >= GetStartTimeInMS())
        {
            IAnimatableDriverTarget target = GetDriverTargetForPlaybackTimeInMS(playbackTimeInMS);
            if(target != null)
                animatableDriver.ExpressTarget(target);
        }
    }

    /// <summary>
    /// Each channel's End.Y is clamped to 0..1 here, while the single-curve version expresses End.Y
    /// unclamped.
    /// </summary>
    public void FinishForView()
    {
        List<MovementDriverTarget> targets = new List<MovementDriverTarget>();
        foreach (var bezierCurve in bezierCurves)
        {
            float result = bezierCurve.End.Y;
            result = Mathf.Clamp(result, 0, 1);
            targets.Add(new MovementDriverTarget(animatableDriver, result));
        }

        animatableDriver.ExpressTarget(new DimensionalMovementDriverTarget(animatableDriver, targets));
    }

    /// <summary>
    /// Only the first curve's span counts; an empty list or a negative span gives 0.
    /// </summary>
    public long GetDurrationInMS()
    {
        float durrationInSeconds = 0;
        if (bezierCurves.Count > 0)
        {
            durrationInSeconds = bezierCurves[0].End.X - bezierCurves[0].Start.X;
        }
        if (durrationInSeconds < 0)//no fattest
            return 0;
        return (long)(durrationInSeconds * 1000);
    }

    /// <summary>
    /// Seconds are derived from the truncated millisecond value, so the result is a whole number of
    /// milliseconds and can sit just below End.X minus Start.X.
    /// </summary>
    public float GetDurrationInSeconds()
    {
        return GetDurrationInMS() / 1000.0f;
    }

    //assumes all curves share same time
    public void OffsetStartTimeInMS(long offset)
    {
        foreach (var bezierCurve in bezierCurves)
        {
            bezierCurve.Start = new Point(bezierCurve.Start.X + (offset / 1000.0f), bezierCurve.Start.Y);
            bezierCurve.End = new Point(bezierCurve.End.X + (offset / 1000.0f), bezierCurve.End.Y);
        }
    }

    /// <summary>
    /// With no curves, the start and end times both read as 0.
    /// </summary>
    public float GetStartTimeInSeconds()
    {
        if (bezierCurves.Count > 0)
        {
            return bezierCurves[0].Start.X;
        }
        return 0;
    }

    private float GetEndTimeInSeconds()
    {
        if (bezierCurves.Count > 0)
        {
            return bezierCurves[0].End.X;
        }
        return 0;
    }

    public long GetStartTimeInMS()
    {
        return (long)(GetStartTimeInSeconds() * 1000);
    }

    /// <summary>
    /// There is no synchronization check here. The driver null check runs once, and only when
    /// effectors exist.
    /// </summary>
    public void TryEnqueueHardwareRequests()
    {
        if (HasHardwareEffectors())
        {            
            if (animatableDriver == null)
            {
                Debug.LogError("Uneable to enque dimensional curve, no driver");
                return;
            }

            foreach (var effector in hardwareEffectors)
            {
                if (effector.GetSerialEffector() != null)
                    effector.GetSerialEffector().AddCurve(animatableDriver.ConvertMovementCurveToSerialCurve(this));
            }
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    /// <summary>
    /// This always returns null, because the channels don't reduce to one serial curve.
    /// </summary>
    public BotTangoSerial.ISerialCurve GetSerialCurve()
    {
        //we don't have a single serial curve to return
        return null;
    }

    /// <summary>
    /// Uses the same overlap rule as the single-curve class, applied to the first curve's times:
    /// the start is exclusive against endTime and the end inclusive against startTime.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        if (GetStartTimeInSeconds() >= endTime)
        {            
            return false;
        }
        if (GetEndTimeInSeconds() < startTime)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each curve is trimmed on its own with the same times, so curves that started aligned stay
    /// aligned.
    /// </summary>
    public void Trim(float startTime, float endTime, bool offsetStartToZero)
    {
        List<BezierCurve> trimmedCurves = new List<BezierCurve>();

        foreach (var curve in bezierCurves)
        {
            var trimmedCurve = TrimCurve(startTime, endTime, offsetStartToZero, curve);
            trimmedCurves.Add(trimmedCurve);
        }
        this.bezierCurves = trimmedCurves;
    }

    /// <summary>
    /// The curve is split at startTime and the right piece is kept, or the left if there is no
    /// right. It is then split at endTime and the left piece kept. An uncut curve is returned as
    /// the same object, with its endpoints shifted in place when offsetting.
    /// </summary>
    private BezierCurve TrimCurve(float startTime, float endTime, bool offsetStartToZero, BezierCurve bezierCurve)
    {
        if (startTime > bezierCurve.Start.X)
        {
            bezierCurve.Bisect(startTime, out BezierCurve left, out BezierCurve right, 0.0001f);
            if (right == null)
                bezierCurve = left;
            else
                bezierCurve = right;
        }
        if (endTime < bezierCurve.End.X)
        {
            bezierCurve.Bisect(endTime, out BezierCurve left, out BezierCurve right, 0.0001f);
            if (left == null)
                bezierCurve = right;
            else
                bezierCurve = left;
        }

        if (offsetStartToZero)
        {
            bezierCurve.Start = new Point(bezierCurve.Start.X - startTime, bezierCurve.Start.Y);
            bezierCurve.End = new Point(bezierCurve.End.X - startTime, bezierCurve.End.Y);
        }

        return bezierCurve;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors != null && hardwareEffectors.Count > 0;
    }

    public override string ToString()
    {
        string result = (animatableDriver.GetAnimatable() as Part).Name + " ";
        for (int i = 0; i < bezierCurves.Count; i++)
        {
            result += "begin_" + i.ToString() + ": ";
            result += bezierCurves[i].Start.X.ToString() + " " + bezierCurves[i].Start.Y.ToString();
            result += "end_" + i.ToString() + ": ";
            result += bezierCurves[i].End.X.ToString() + " " + bezierCurves[i].End.Y.ToString();
        }
        return result;
    }

    /// <summary>
    /// This only logs and returns null, so callers must handle a null list.
    /// </summary>
    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        Debug.LogError("Dimensional movement curves cannot (and should not) convert to keyframes. Use an instance of Samples To Keyframe Generator, or rethink some things if that's not an option...");
        return null;
    }

    /// <summary>
    /// Each curve is rebuilt into a new BezierCurve before the constructor rounds endpoints, so
    /// that rounding acts on the replicas and not on this instance's curves.
    /// </summary>
    public IMovementCurve Clone()
    {
        List<BezierCurve> replicatedBeziers = new List<BezierCurve>();
        foreach (var curve in bezierCurves)
        {
            replicatedBeziers.Add(new BezierCurve(curve));
        }

        List<IHardwareEffector> replicatedHardwareEffectors = null;
        if (this.hardwareEffectors != null)
        {
            replicatedHardwareEffectors = new List<IHardwareEffector>();
            replicatedHardwareEffectors.AddRange(this.hardwareEffectors);
        }

        return new DimensionalCurvedDriverMovementCurve(animatableDriver, replicatedBeziers, replicatedHardwareEffectors);
    }
}
