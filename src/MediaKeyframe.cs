using JalveVio.Bottango.Articulation;

/// <summary>
/// A keyframe of a media track: the media starts at its frame and plays for its length.
/// </summary>
public class MediaKeyframe : BotKeyframe
{
    public float length;

    public MediaKeyframe(BotAnimationTrack track, int frame, float length)
    {
        animationTrack = track;
        Frame = frame;
        this.length = length;
    }

    public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        MediaKeyframeEditedCommandState commandState = new MediaKeyframeEditedCommandState(this);
        length = (botKeyframe as MediaKeyframe).length;
        commandState.Recapture();
        return commandState;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new MediaKeyframe(parentTrack, Frame, length);
    }
}
