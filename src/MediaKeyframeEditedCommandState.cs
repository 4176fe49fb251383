using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// An edit of a media keyframe's length: the length when made, and after Recapture the length
/// edited to.
/// </summary>
public class MediaKeyframeEditedCommandState : ICommandState
{
    public MediaKeyframe keyframe;
    private float lengthBefore;
    private float lengthAfter;

    public MediaKeyframeEditedCommandState(MediaKeyframe keyframe)
    {
        this.keyframe = keyframe;
        lengthBefore = keyframe.length;
        lengthAfter = keyframe.length;
    }

    public void Recapture()
    {
        lengthAfter = keyframe.length;
    }

    public void Apply()
    {
        SetLength(lengthAfter);
    }

    public void Revert()
    {
        SetLength(lengthBefore);
    }

    private void SetLength(float length)
    {
        keyframe.length = length;
        EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyframe.animationTrack, new List<JalveVio.Bottango.Articulation.BotKeyframe> { keyframe }, false));
    }

    public bool IsEquivilent()
    {
        return lengthBefore == lengthAfter;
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
