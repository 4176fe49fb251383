/*
 * Records a trigger keyframe's frame when the state is constructed, and again when Recapture is
 * called after the move. Apply and Revert put the keyframe at the later or the earlier frame on
 * its own track, then announce the change through the events manager. Construct the state before
 * the move and call Recapture after it, or both frames stay equal.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// An edit of a trigger keyframe, which can only move: its frame when made, and after Recapture
/// the frame it moved to.
/// </summary>
public class TriggerKeyframeEditedCommandState : ICommandState
{
    public TriggerKeyframe keyframe;
    private int frameBefore;
    private int frameAfter;

    public TriggerKeyframeEditedCommandState(TriggerKeyframe keyframe)
    {
        this.keyframe = keyframe;
        frameBefore = keyframe.Frame;
        // Both frames start equal, so a state that is never recaptured counts as equivalent, and
        // Apply and Revert then move the keyframe to the same frame.
        frameAfter = keyframe.Frame;
    }

    public void Recapture()
    {
        frameAfter = keyframe.Frame;
    }

    public void Apply()
    {
        SetFrame(frameAfter);
    }

    public void Revert()
    {
        SetFrame(frameBefore);
    }

    private void SetFrame(int frame)
    {
        keyframe.animationTrack.MoveKeyframe(keyframe, frame);
        EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyframe.animationTrack, new List<BotKeyframe> { keyframe }, true));
    }

    public bool IsEquivilent()
    {
        return frameBefore == frameAfter;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Edit Trigger Keyframe";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
