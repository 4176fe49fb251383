using BotTangoSerial;
using JalveVio.Bottango.Articulation;

/// <summary>
/// A keyframe of a movement track: a normalized movement (0..1) at its frame, with bezier handles
/// kept relative to the keyframe as (seconds, movement) offsets. An auto-bezier keyframe sets its
/// handles from its neighbours: each reaches a third of the way to its neighbour (its desired x),
/// along the slope between the neighbours, flat at the ends of the track and at a peak or dip.
/// </summary>
public class MovementKeyframe : BotKeyframe
{
    public enum MovementHandleType
    {
        AutoBezier,
        Bezier
    }

    public float Movement;
    public Point InTangent = new Point(0f, 0f);
    public Point OutTangent = new Point(0f, 0f);
    public MovementHandleType HandleType;

    public MovementKeyframe(BotAnimationTrack track, int frame, float movement, bool autoBezier)
    {
        animationTrack = track;
        Frame = frame;
        Movement = movement;
        HandleType = autoBezier ? MovementHandleType.AutoBezier : MovementHandleType.Bezier;
    }

    /// <summary>
    /// Sets an auto-bezier keyframe's handles on the slope between its neighbours, keeping their
    /// lengths; with rebalanceNeighbors, its auto-bezier neighbours are rebalanced too.
    /// </summary>
    public void ReballanceAutoBezier(bool rebalanceNeighbors)
    {
        BotKeyframe previous = animationTrack.GetKeyframeBeforeKeyframe(this);
        BotKeyframe next = animationTrack.GetKeyframeAfterKeyframe(this);

        if (HandleType == MovementHandleType.AutoBezier)
        {
            float slope = 0f;
            MovementKeyframe previousMovement = previous as MovementKeyframe;
            MovementKeyframe nextMovement = next as MovementKeyframe;
            if (previousMovement != null && nextMovement != null)
            {
                bool peakOrDip = (Movement - previousMovement.Movement) * (nextMovement.Movement - Movement) <= 0f;
                if (!peakOrDip)
                {
                    slope = (nextMovement.Movement - previousMovement.Movement) / (TimeOf(nextMovement) - TimeOf(previousMovement));
                }
            }
            SetHandles(InTangent.X, OutTangent.X, slope);
        }

        if (rebalanceNeighbors)
        {
            (previous as MovementKeyframe)?.ReballanceAutoBezier(false);
            (next as MovementKeyframe)?.ReballanceAutoBezier(false);
        }
    }

    /// <summary>
    /// Sets an auto-bezier keyframe's handle lengths to a third of the time to each neighbour
    /// (none toward a side without one), then balances it. A keyframe put between two others is
    /// balanced only here (AddKeyframes).
    /// </summary>
    public void CacheDesiredXForAutoBezier()
    {
        if (HandleType != MovementHandleType.AutoBezier)
        {
            return;
        }
        BotKeyframe previous = animationTrack.GetKeyframeBeforeKeyframe(this);
        BotKeyframe next = animationTrack.GetKeyframeAfterKeyframe(this);
        float inX = previous == null ? 0f : (TimeOf(previous) - TimeOf(this)) / 3f;
        float outX = next == null ? 0f : (TimeOf(next) - TimeOf(this)) / 3f;
        SetHandles(inX, outX, 0f);
        ReballanceAutoBezier(false);
    }

    /// <summary>
    /// Moves the keyframe's movement by delta within 0..1; it and its auto-bezier neighbours are
    /// balanced again.
    /// </summary>
    public void ModifyMovement(float delta)
    {
        Movement = UnityEngine.Mathf.Clamp01(Movement + delta);
        ReballanceAutoBezier(true);
    }

    /// <summary>
    /// After a handle is dragged the keyframe becomes a plain bezier, and the other handle is put
    /// on the same slope, keeping its length in time. A changed handle with no time length gives
    /// no slope, so nothing else changes.
    /// </summary>
    public void UpdateTangents(bool inChanged)
    {
        HandleType = MovementHandleType.Bezier;
        Point changed = inChanged ? InTangent : OutTangent;
        if (changed.X == 0f)
        {
            return;
        }
        float slope = changed.Y / changed.X;
        if (inChanged)
        {
            OutTangent = new Point(OutTangent.X, OutTangent.X * slope);
        }
        else
        {
            InTangent = new Point(InTangent.X, InTangent.X * slope);
        }
    }

    private void SetHandles(float inX, float outX, float slope)
    {
        InTangent = new Point(inX, inX * slope);
        OutTangent = new Point(outX, outX * slope);
    }

    private float TimeOf(BotKeyframe keyframe)
    {
        return (float)keyframe.Frame / animationTrack.parentClip.FPS;
    }

    public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        MovementKeyframeEditedCommandState commandState = new MovementKeyframeEditedCommandState(this);
        MovementKeyframe other = botKeyframe as MovementKeyframe;
        Movement = other.Movement;
        InTangent = new Point(other.InTangent.X, other.InTangent.Y);
        OutTangent = new Point(other.OutTangent.X, other.OutTangent.Y);
        HandleType = other.HandleType;
        commandState.Recapture();
        return commandState;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        MovementKeyframe clone = new MovementKeyframe(parentTrack, Frame, Movement, HandleType == MovementHandleType.AutoBezier);
        clone.InTangent = new Point(InTangent.X, InTangent.Y);
        clone.OutTangent = new Point(OutTangent.X, OutTangent.Y);
        return clone;
    }
}
