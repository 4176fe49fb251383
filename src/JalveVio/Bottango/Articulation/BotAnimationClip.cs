using System.Collections.Generic;
using System.Linq;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// An animation: a track for each animated item, over frames 0..durationInFrames at FPS frames
    /// a second.
    /// </summary>
    public class BotAnimationClip
    {
        public int FPS { get; private set; }
        public int durationInFrames;
        public List<BotAnimationTrack> animationTracks = new List<BotAnimationTrack>();

        public BotAnimationClip(int fps, int durationInFrames)
        {
            FPS = fps;
            this.durationInFrames = durationInFrames;
        }

        public float DurationInSeconds => (float)durationInFrames / FPS;

        /// <summary>
        /// Tracks whose item another track's item drives (it obscures it), or whose item is a
        /// sibling of an item kept on an earlier track; their keyframes do not play.
        /// </summary>
        public List<BotAnimationTrack> GetInvalidAnimationTracks()
        {
            List<IAnimatable> animatables = animationTracks.Select(t => t.animatable).ToList();
            List<IAnimatable> siblingObscured = ObscuredAnimatableUtility.GetPreservedAnimatablesAndSiblingObscured(animatables).Item2;
            return animationTracks.Where(t => siblingObscured.Contains(t.animatable) ||
                ObscuredAnimatableUtility.GetAnimatableThatObscuresAnimatable(t.animatable, animatables) != null).ToList();
        }
    }
}
