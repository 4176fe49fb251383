/*
 * Records a track's addition to its parent clip for undo and redo: Apply adds it back through the
 * clip and Revert takes it out of the clip's track list.
 */
using JalveVio.Bottango.Articulation;

/// <summary>
/// A track added to its clip; reverting takes it off the clip again.
/// </summary>
public class AnimationTrackAddedCommandState : ICommandState
{
    private BotAnimationTrack track;

    public AnimationTrackAddedCommandState(BotAnimationTrack track)
    {
        this.track = track;
    }

    public void Apply()
    {
        // The check keeps a repeated Apply from listing the track twice.
        if (!track.parentClip.animationTracks.Contains(track))
        {
            track.parentClip.AddTrack(track);
        }
    }

    public void Revert()
    {
        track.parentClip.animationTracks.Remove(track);
    }

    public bool IsEquivilent()
    {
        return false;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Add Track";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
