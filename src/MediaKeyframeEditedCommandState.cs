/*
 * Apply and Revert both go through Set, which moves the keyframe on its track to the stored frame,
 * writes the length and sends a keyframes-changed event. The constructor makes after equal to
 * before, so Recapture must run once the edit is done, or Apply writes back the original values.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// An edit of a media keyframe's frame and length: their values when made, and after Recapture
/// the values edited to.
/// </summary>
public class MediaKeyframeEditedCommandState : ICommandState
{
    public MediaKeyframe keyframe;
    private (int frame, float length) before;
    private (int frame, float length) after;

    public MediaKeyframeEditedCommandState(MediaKeyframe keyframe)
    {
        this.keyframe = keyframe;
        before = (keyframe.Frame, keyframe.length);
        after = before;
    }

    public void Recapture()
    {
        after = (keyframe.Frame, keyframe.length);
    }

    public void Apply()
    {
        Set(after);
    }

    public void Revert()
    {
        Set(before);
    }

    private void Set((int frame, float length) state)
    {
        // Read before MoveKeyframe, since afterwards the frame already equals state.frame and the
        // event would always report no time change.
        bool timeChanged = keyframe.Frame != state.frame;
        keyframe.animationTrack.MoveKeyframe(keyframe, state.frame);
        keyframe.length = state.length;
        EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyframe.animationTrack, new List<JalveVio.Bottango.Articulation.BotKeyframe> { keyframe }, timeChanged));
    }

    public bool IsEquivilent()
    {
        // Tuple equality compares frame and length by value: (12, 2.5) against (12, 2.5) is
        // equivalent.
        return before == after;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Edit Media Keyframe";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
