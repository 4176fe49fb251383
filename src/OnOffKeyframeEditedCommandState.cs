/*
 * Snapshots an on/off keyframe's frame and state so the undo system can switch it between them.
 * The constructor must run before the edit and Recapture after it. Apply and Revert then write one
 * snapshot back and announce the change to listeners.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// An edit of an on/off keyframe's frame and state: their values when made, and after Recapture
/// the values edited to.
/// </summary>
public class OnOffKeyframeEditedCommandState : ICommandState
{
    public OnOffKeyframe keyframe;
    private (int frame, bool on) before;
    private (int frame, bool on) after;

    public OnOffKeyframeEditedCommandState(OnOffKeyframe keyframe)
    {
        this.keyframe = keyframe;
        before = (keyframe.Frame, keyframe.on);
        // Until Recapture runs, after equals before, so IsEquivilent reports no change.
        after = before;
    }

    public void Recapture()
    {
        after = (keyframe.Frame, keyframe.on);
    }

    public void Apply()
    {
        Set(after);
    }

    public void Revert()
    {
        Set(before);
    }

    private void Set((int frame, bool on) state)
    {
        // The keyframe is moved only when its frame differs, and the same flag tells listeners
        // whether timing changed.
        bool timeChanged = keyframe.Frame != state.frame;
        if (timeChanged)
        {
            keyframe.animationTrack.MoveKeyframe(keyframe, state.frame);
        }
        keyframe.on = state.on;
        EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyframe.animationTrack, new List<BotKeyframe> { keyframe }, timeChanged));
    }

    public bool IsEquivilent()
    {
        // Tuple equality compares frame and state element by element.
        return before == after;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Edit On Off Keyframe";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
