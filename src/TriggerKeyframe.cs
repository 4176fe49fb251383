using JalveVio.Bottango.Articulation;

/// <summary>
/// A keyframe of a trigger track: the effector fires at its frame. It holds no value.
/// </summary>
public class TriggerKeyframe : BotKeyframe
{
    public TriggerKeyframe(BotAnimationTrack track, int frame)
    {
        animationTrack = track;
        Frame = frame;
    }

    /// <summary>
    /// There is nothing to take; the state records that nothing changed.
    /// </summary>
    public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        return new TriggerKeyframeEditedCommandState(this);
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new TriggerKeyframe(parentTrack, Frame);
    }
}
