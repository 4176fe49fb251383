/*
 * Apply and Revert both go through Set, which writes all five captured fields back and sends one
 * keyframes-changed event for the keyframe. The constructor takes the snapshot through Capture,
 * and Recapture must run after the edit, as ReplaceDataFromNewKeyframe does; otherwise after still
 * equals before and Apply restores the original values.
 */
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// An edit of a movement keyframe's frame, movement and handles: their values when made, and after
/// Recapture the values edited to.
/// </summary>
public class MovementKeyframeEditedCommandState : ICommandState
{
    public MovementKeyframe keyframe;
    private (int frame, float movement, Point inTangent, Point outTangent, MovementKeyframe.MovementHandleType handleType) before;
    private (int frame, float movement, Point inTangent, Point outTangent, MovementKeyframe.MovementHandleType handleType) after;

    public MovementKeyframeEditedCommandState(MovementKeyframe keyframe)
    {
        this.keyframe = keyframe;
        before = Capture();
        after = before;
    }

    public void Recapture()
    {
        after = Capture();
    }

    /// <summary>
    /// The field order here must match the tuples of before, after and Set, since tuples convert by
    /// position, not by name.
    /// </summary>
    private (int, float, Point, Point, MovementKeyframe.MovementHandleType) Capture()
    {
        return (keyframe.Frame, keyframe.Movement, keyframe.InTangent, keyframe.OutTangent, keyframe.HandleType);
    }

    public void Apply()
    {
        Set(after);
    }

    public void Revert()
    {
        Set(before);
    }

    private void Set((int frame, float movement, Point inTangent, Point outTangent, MovementKeyframe.MovementHandleType handleType) state)
    {
        // Computed before any move. MoveKeyframe is called only when the frame differs, so an edit
        // of movement or handles alone never calls it.
        bool timeChanged = keyframe.Frame != state.frame;
        if (timeChanged)
        {
            keyframe.animationTrack.MoveKeyframe(keyframe, state.frame);
        }
        keyframe.Movement = state.movement;
        keyframe.InTangent = state.inTangent;
        keyframe.OutTangent = state.outTangent;
        keyframe.HandleType = state.handleType;
        // Sent after every field is set, so listeners see the whole restored state; timeChanged
        // tells them whether the keyframe changed frame.
        EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyframe.animationTrack, new List<BotKeyframe> { keyframe }, timeChanged));
    }

    /// <summary>
    /// Handles are compared by reference: an edit always sets new ones.
    /// </summary>
    public bool IsEquivilent()
    {
        return before == after;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Edit Movement Keyframe";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
