/*
 * Turns one animatable's trigger keyframes into driver targets and hardware curves. A target
 * exists only when the play time falls exactly on a keyframe. Each keyframe becomes one trigger
 * curve at its time in seconds. Inserting fills only an empty frame, and cloning copies every
 * keyframe onto a new track of the given clip.
 */
using System.Collections.Generic;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A track of trigger keyframes: the effector fires at each keyframe's frame, and only there.
    /// </summary>
    public class TriggerAnimationTrack : BotAnimationTrack
    {
        public TriggerAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
        {
        }

        /// <summary>
        /// A trigger at a keyframe's exact time, else none.
        /// </summary>
        public override IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            // Unlike the movement and on/off tracks, this gives no home target between keyframes;
            // null means nothing fires at this time.
            if (GetKeyframeFromExactPlaytime(playTime) == null)
            {
                return null;
            }
            return new TriggerDriverTarget(GetAnimatableDriver());
        }

        public override List<IMovementCurve> GetAllCurves()
        {
            List<IMovementCurve> curves = new List<IMovementCurve>();
            foreach (BotKeyframe keyframe in GetAllKeyframes())
            {
                // Frame over FPS gives seconds: frame 60 at 30 FPS fires at 2 s.
                TriggerEffectorMovementCurve curve = new TriggerEffectorMovementCurve(GetAnimatableDriver(), (float)keyframe.Frame / parentClip.FPS);
                // The driver returns a list of curves for each reference curve, and all of them
                // are added.
                curves.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(curve, true));
            }
            return curves;
        }

        /// <summary>
        /// An empty frame gets a keyframe; an occupied frame is left as it is.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
            if (GetKeyframeFromFrame(frame) == null)
            {
                BotKeyframe keyframe = GetInsertedKeyframe(driverTarget, frame);
                AddKeyframes(new List<BotKeyframe> { keyframe });
                // Both neighbours are null because inserting a trigger edits no other keyframe.
                results.Add(new KeyframeInsertResult(keyframe, null, null));
            }
            return results;
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            return new TriggerKeyframe(this, frame);
        }

        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            TriggerAnimationTrack track = new TriggerAnimationTrack(animatable, parentClip);
            // Each keyframe is cloned against the new track, so the copies belong to it.
            track.AddKeyframes(GetAllKeyframes().ConvertAll(k => k.CreateClone(track)));
            return track;
        }
    }
}
