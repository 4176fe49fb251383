using JalveVio.Bottango.Articulation;

/// <summary>
/// A keyframe of an on/off track: from its frame on, the effector is on or off.
/// </summary>
public class OnOffKeyframe : BotKeyframe
{
    public bool on;

    public OnOffKeyframe(BotAnimationTrack track, int frame, bool on)
    {
        animationTrack = track;
        Frame = frame;
        this.on = on;
    }

    public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        OnOffKeyframeEditedCommandState commandState = new OnOffKeyframeEditedCommandState(this);
        on = (botKeyframe as OnOffKeyframe).on;
        commandState.Recapture();
        return commandState;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new OnOffKeyframe(parentTrack, Frame, on);
    }
}
