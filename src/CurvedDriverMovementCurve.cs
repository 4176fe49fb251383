/*
 * Wraps one Bezier curve whose X axis is playback time in seconds and whose Y axis is a movement
 * value, clamped to 0..1 when evaluated. It turns that curve into driver targets for the view,
 * serial curves for hardware, or a pair of keyframes. The constructor builds its own BezierCurve
 * and rounds its endpoints. OffsetStartTimeInMS and Trim later shift or replace that curve in
 * place. A curve whose duration is zero or negative is treated as a pose: both evaluation paths
 * then give End.Y at any playback time.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using BotTangoSerial;
using UnityEngine;

//Used for smooth tweens to any legal target
public class CurvedDriverMovementCurve : IMovementCurve
{
    /// <summary>
    /// Receives every expressed target and converts this curve for hardware; ToString also casts
    /// its animatable to Part.
    /// </summary>
    public IAnimatableDriver animatableDriver { get; protected set; }

    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    public BezierCurve bezierCurve { get; protected set; }

    public CurvedDriverMovementCurve(IAnimatableDriver animatableDriver, BezierCurve bezierCurve, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        // The stored curve is a new BezierCurve built from the argument, and the rounding below
        // reads the argument's endpoints. Times round to three decimals and values to four, so
        // Start.X 1.23456 becomes 1.235.
        this.bezierCurve = new BezierCurve(bezierCurve);

        //we only round the start and end, which determine duration
        this.bezierCurve.Start = new Point(
            (float)Math.Round(bezierCurve.Start.X, 3),
            (float)Math.Round(bezierCurve.Start.Y, 4));
        this.bezierCurve.End = new Point(
            (float)Math.Round(bezierCurve.End.X, 3),
            (float)Math.Round(bezierCurve.End.Y, 4));

        // A null list is replaced by an empty one so the foreach and Count calls below never meet
        // null; a non-null list is kept as the same reference the caller passed.
        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }

    /// <summary>
    /// Playback time arrives in milliseconds, so 1500 ms becomes 1.5 s before it is compared with
    /// curve X values.
    /// </summary>
    public void EvaluateForView(long playbackTimeInMS)
    {
        float playbackTimeInSeconds = (playbackTimeInMS / 1000.0f);

        // The early return needs a positive duration, so a pose curve falls through and expresses
        // End.Y even before its start time.
        if (playbackTimeInSeconds < bezierCurve.Start.X && bezierCurve.End.X - bezierCurve.Start.X > 0)
        {
            //before the playback start time, Don't evaluate at all and let the Animatable do it's thing
            return;
        }

        if (bezierCurve.End.X - bezierCurve.Start.X > 0)//movement over time
        {
            // At or after the end, End.Y is expressed directly instead of evaluating, so late
            // frames land exactly on the final value.
            if(playbackTimeInSeconds >= bezierCurve.End.X)
            {
                //we are past the end, just express the target value
                animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, bezierCurve.End.Y));
            }
            else
            {
                // The curve is solved for this time with a 0.001 tolerance. The clamp keeps the
                // result in 0..1 even where control points push the curve past that range.
                float result = bezierCurve.Evaluate(playbackTimeInSeconds, .001f);
                result = Mathf.Clamp(result, 0, 1);
                animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, result));
            }
        }
        else//pose driver
            animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, bezierCurve.End.Y));
    }

    public void FinishForView()
    {
        animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, bezierCurve.End.Y));
    }

    /// <summary>
    /// Duration truncates to whole milliseconds and a negative span gives 0. For example, Start.X
    /// 1.0 and End.X 2.5 give 1500.
    /// </summary>
    public long GetDurrationInMS()
    {
        float durrationInSeconds = bezierCurve.End.X - bezierCurve.Start.X;
        if (durrationInSeconds < 0)//no fattest
            return 0;
        return (long)(durrationInSeconds * 1000);
    }

    public float GetDurrationInSeconds()
    {
        float durrationInSeconds = bezierCurve.End.X - bezierCurve.Start.X;
        if (durrationInSeconds < 0)//no fattest
            return 0;
        return durrationInSeconds;
    }

    public long GetStartTimeInMS()
    {
        return (long)(bezierCurve.Start.X * 1000);
    }

    public float GetStartTimeInSeconds()
    {
        return bezierCurve.Start.X;
    }

    /// <summary>
    /// Only Start and End move, by offset/1000 seconds; StartControl and EndControl are not touched
    /// here. An offset of 500 moves a 1.0–2.0 curve to 1.5–2.5.
    /// </summary>
    public void OffsetStartTimeInMS(long offset)
    {
        bezierCurve.Start = new Point(bezierCurve.Start.X + (offset / 1000.0f), bezierCurve.Start.Y);
        bezierCurve.End = new Point(bezierCurve.End.X + (offset / 1000.0f), bezierCurve.End.Y);
    }

    /// <summary>
    /// The method returns at the first Motor that is not synchronized, which also skips every
    /// effector after it. With an empty list nothing is sent and no error is logged. Each effector
    /// that has a serial effector gets its own conversion call.
    /// </summary>
    public void TryEnqueueHardwareRequests()
    {
        foreach (var effector in hardwareEffectors)
        {
            if(effector is Motor && !(effector as Motor).synchronized)
            {
                return;
            }

            if (animatableDriver == null)
            {
                Debug.LogError("Unable to convert movement curve to serial curve, No driver");
                return;
            }
            if (effector.GetSerialEffector() != null)
                effector.GetSerialEffector().AddCurve(animatableDriver.ConvertMovementCurveToSerialCurve(this));
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    /// <summary>
    /// The start time is exclusive and the end time inclusive. A 2–3 s curve is out of range for
    /// 0–2, because the start equals endTime, but in range for 3–4.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        if (bezierCurve.Start.X >= endTime)
        {
            return false;
        }
        if (bezierCurve.End.X < startTime)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Trimming splits at startTime and keeps the right piece, falling back to the left one if
    /// there is no right piece. It then splits at endTime and keeps the left piece. With
    /// offsetStartToZero, startTime is subtracted from both endpoints, so trimming a 1–4 s curve to
    /// 2–3 gives 0–1.
    /// </summary>
    public void Trim(float startTime, float endTime, bool offsetStartToZero)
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
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors.Count > 0;
    }

    /// <summary>
    /// A value is returned only for a time from Start.X to End.X inclusive, or for a pose curve.
    /// Past the end this returns null, whereas EvaluateForView expresses End.Y.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        float playbackTimeInSeconds = (playbackTimeInMS / 1000.0f);

        if (playbackTimeInSeconds >= bezierCurve.Start.X && playbackTimeInSeconds <= bezierCurve.End.X || bezierCurve.End.X - bezierCurve.Start.X <= 0)
        {
            if (bezierCurve.End.X - bezierCurve.Start.X > 0)//movement over time
            {
                float result = bezierCurve.Evaluate(playbackTimeInSeconds, .001f);
                result = Mathf.Clamp(result, 0, 1);
                return new MovementDriverTarget(animatableDriver, result);
            }
            else//pose driver
            {
                return new MovementDriverTarget(animatableDriver, bezierCurve.End.Y);
            }
        }
        return null;
    }

    public override string ToString()
    {
        return (animatableDriver.GetAnimatable() as Part).Name + " " +
                 "begin: " + bezierCurve.Start.X.ToString("f3") + " " + bezierCurve.Start.Y.ToString("f3") +
                    " end: " + bezierCurve.End.X.ToString("f3") + " " + bezierCurve.End.Y.ToString("f3");
    }

    /// <summary>
    /// Frame numbers are seconds times the clip FPS, rounded, so 1.5 s at 30 FPS is frame 45. The
    /// control points become the inner tangents and the outer tangents are zero.
    /// </summary>
    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        MovementKeyframe firstFrame = new MovementKeyframe(
            parentTrack, 
            Mathf.RoundToInt(bezierCurve.Start.X * parentTrack.parentClip.FPS), 
            bezierCurve.Start.Y, 
            false);

        firstFrame.InTangent = new Point(0, 0);
        firstFrame.OutTangent = new Point(bezierCurve.StartControl.X, bezierCurve.StartControl.Y);

        MovementKeyframe lastFrame = new MovementKeyframe(
            parentTrack,
            Mathf.RoundToInt(bezierCurve.End.X * parentTrack.parentClip.FPS),
            bezierCurve.End.Y,
            false);

        lastFrame.OutTangent = new Point(0, 0);
        lastFrame.InTangent = new Point(bezierCurve.EndControl.X, bezierCurve.EndControl.Y);

        List<BotKeyframe> result = new List<BotKeyframe>();

        result.Add(firstFrame);
        result.Add(lastFrame);

        return result;
    }

    /// <summary>
    /// The effector list is new but holds the same effector objects. The curve passes through the
    /// constructor again, which rounds its endpoints once more.
    /// </summary>
    public IMovementCurve Clone()
    {
        List<IHardwareEffector> replicatedHardwareEffectors = null;
        if(this.hardwareEffectors != null)
        {
            replicatedHardwareEffectors = new List<IHardwareEffector>();
            replicatedHardwareEffectors.AddRange(this.hardwareEffectors);
        }
        return new CurvedDriverMovementCurve(animatableDriver, new BezierCurve(bezierCurve), replicatedHardwareEffectors);
    }
}
