using System.Collections.Generic;
using System.Linq;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// An animation: a track for each animated item, over frames 0..durationInFrames at FPS frames
    /// a second. The work area is the span that plays, the record area the span that records; loop
    /// plays the work area again at its end.
    /// </summary>
    public class BotAnimationClip
    {
        public string name;
        public int FPS { get; private set; }
        public int durationInFrames;
        public int workAreaStart;
        public int workAreaEnd;
        public int recordAreaStart;
        public int recordAreaEnd;
        public bool loop;
        public List<BotAnimationTrack> animationTracks = new List<BotAnimationTrack>();

        /// <summary>
        /// The work and record areas start as the whole clip.
        /// </summary>
        public BotAnimationClip(int fps, int durationInFrames)
        {
            FPS = fps;
            this.durationInFrames = durationInFrames;
            workAreaEnd = durationInFrames;
            recordAreaEnd = durationInFrames;
        }

        public float DurationInSeconds => (float)durationInFrames / FPS;

        public void AddTrack(BotAnimationTrack track)
        {
            animationTracks.Add(track);
        }

        public BotAnimationTrack GetAnimationTrackForAnimatable(IAnimatable animatable)
        {
            return animationTracks.FirstOrDefault(t => t.animatable == animatable);
        }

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

        public List<BotAnimationTrack> GetValidTracks()
        {
            return animationTracks.Except(GetInvalidAnimationTracks()).ToList();
        }

        public List<BotKeyframe> GetAllKeyframes()
        {
            return animationTracks.SelectMany(t => t.GetAllKeyframes()).ToList();
        }

        /// <summary>
        /// The target of every valid track that has one at the playtime.
        /// </summary>
        public List<IAnimatableDriverTarget> GetTargetsForPlaytime(float playtime)
        {
            return GetValidTracks().Select(t => t.GetDriverTarget(playtime)).Where(t => t != null).ToList();
        }

        /// <summary>
        /// New movement curves between the keyframes of every valid track.
        /// </summary>
        public List<IMovementCurve> GetAllCurves()
        {
            return GetValidTracks().SelectMany(t => t.GetAllCurves()).ToList();
        }

        public Dictionary<BotAnimationTrack, List<BotKeyframe>> GetTracksForKeyframes(List<BotKeyframe> keyframes)
        {
            return keyframes.GroupBy(k => k.animationTrack).ToDictionary(g => g.Key, g => g.ToList());
        }
    }
}
