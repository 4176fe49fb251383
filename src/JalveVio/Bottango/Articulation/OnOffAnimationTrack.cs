using System.Collections.Generic;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A track of on/off keyframes: each switches the effector at its frame, and the state holds
    /// until the next one. Before the first keyframe its state holds, as a movement track's does.
    /// </summary>
    public class OnOffAnimationTrack : BotAnimationTrack
    {
        public OnOffAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
        {
        }

        public override IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            TimeframePosition position = GetTimeframePosition(playTime, parentClip.FPS);
            if (position.useType == TimeframePosition.UseType.UseHome)
            {
                return GetAnimatableDriver().GetHomeTarget();
            }
            return new OnOffDriverTarget(GetAnimatableDriver(), (position.botKeyframe1 as OnOffKeyframe).on);
        }

        /// <summary>
        /// One switch a keyframe, at its time.
        /// </summary>
        public override List<IMovementCurve> GetAllCurves()
        {
            List<IMovementCurve> curves = new List<IMovementCurve>();
            foreach (OnOffKeyframe keyframe in GetAllKeyframes())
            {
                OnOffEffectorMovementCurve curve = new OnOffEffectorMovementCurve(GetAnimatableDriver(), keyframe.on, (float)keyframe.Frame / parentClip.FPS);
                curves.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(curve, true));
            }
            return curves;
        }

        /// <summary>
        /// An empty frame gets a keyframe with the target's state; an occupied frame is left as it
        /// is.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
            if (GetKeyframeFromFrame(frame) == null)
            {
                BotKeyframe keyframe = GetInsertedKeyframe(driverTarget, frame);
                AddKeyframes(new List<BotKeyframe> { keyframe });
                results.Add(new KeyframeInsertResult(keyframe, null, null));
            }
            return results;
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            return new OnOffKeyframe(this, frame, (driverTarget as OnOffDriverTarget).on);
        }

        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            OnOffAnimationTrack track = new OnOffAnimationTrack(animatable, parentClip);
            track.AddKeyframes(GetAllKeyframes().ConvertAll(k => k.CreateClone(track)));
            return track;
        }
    }
}
