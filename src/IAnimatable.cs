/*
 * Hands out an animatable's driver, new tracks for clips, and control maps.
 */
using JalveVio.Bottango.Articulation;

public interface IAnimatable
{
    IAnimatableDriver GetAnimatableDriver();
    BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip);
    ILiveControlMap CreateNewControlMap();
}
