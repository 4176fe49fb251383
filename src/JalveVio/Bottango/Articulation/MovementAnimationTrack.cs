using System.Collections.Generic;
using BotTangoSerial;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A track of movement keyframes. Between two keyframes the movement follows the Bézier of the
    /// first one's out tangent and the second one's in tangent; before the first and after the last
    /// it holds. Inside a dimensional track it is the track of one dimension.
    /// </summary>
    public class MovementAnimationTrack : BotAnimationTrack
    {
        public DimensionalAnimationTrack parentDimensionalTrack;

        public MovementAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
        {
        }

        public override IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            float? movement = GetMovement(playTime);
            if (movement == null)
            {
                return GetAnimatableDriver().GetHomeTarget();
            }
            return new MovementDriverTarget(GetAnimatableDriver(), movement.Value);
        }

        /// <summary>
        /// The movement at a time, clamped to 0..1; null without keyframes.
        /// </summary>
        public float? GetMovement(float playTime)
        {
            TimeframePosition position = GetTimeframePosition(playTime, parentClip.FPS);
            switch (position.useType)
            {
                case TimeframePosition.UseType.UseKey1:
                    return (position.botKeyframe1 as MovementKeyframe).Movement;
                case TimeframePosition.UseType.UseNormalizedPositon:
                    BezierCurve curve = GetBezierCurve(position.botKeyframe1 as MovementKeyframe, position.botKeyframe2 as MovementKeyframe);
                    return UnityEngine.Mathf.Clamp01(curve.Evaluate(playTime, .001f));
            }
            return null;
        }

        /// <summary>
        /// The curve between two keyframes, in seconds; the tangents are its control points.
        /// </summary>
        public BezierCurve GetBezierCurve(MovementKeyframe keyframe1, MovementKeyframe keyframe2)
        {
            return new BezierCurve(
                new Point((float)keyframe1.Frame / parentClip.FPS, keyframe1.Movement),
                new Point(keyframe1.OutTangent.X, keyframe1.OutTangent.Y),
                new Point((float)keyframe2.Frame / parentClip.FPS, keyframe2.Movement),
                new Point(keyframe2.InTangent.X, keyframe2.InTangent.Y));
        }

        /// <summary>
        /// The movement from startFrame to endFrame as one curve: the piece of the keyframes' curve
        /// when both lie between the same two keyframes, else a hold at the movement there.
        /// </summary>
        public BezierCurve GetBezierCurveBetweenFrames(int startFrame, int endFrame, float homeMovement)
        {
            float startTime = (float)startFrame / parentClip.FPS;
            float endTime = (float)endFrame / parentClip.FPS;
            BotKeyframe keyframe1 = GetKeyframeFromFrame(startFrame) ?? GetKeyframeBeforeFrame(startFrame);
            BotKeyframe keyframe2 = keyframe1 == null ? null : GetKeyframeAfterKeyframe(keyframe1);
            if (keyframe2 != null && keyframe2.Frame >= endFrame)
            {
                BezierCurve curve = GetBezierCurve(keyframe1 as MovementKeyframe, keyframe2 as MovementKeyframe);
                curve.Bisect(startTime, out BezierCurve left, out BezierCurve right, 0.0001f);
                right.Bisect(endTime, out left, out _, 0.0001f);
                return left;
            }
            float movement = GetMovement(startTime) ?? homeMovement;
            return new BezierCurve(new Point(startTime, movement), new Point(0, 0), new Point(endTime, movement), new Point(0, 0));
        }

        protected override List<IMovementCurve> GetMovementCurvesForKeyframes(BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            CurvedDriverMovementCurve curve = new CurvedDriverMovementCurve(GetAnimatableDriver(), GetBezierCurve(keyframe1 as MovementKeyframe, keyframe2 as MovementKeyframe));
            return GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(curve, true);
        }

        /// <summary>
        /// An empty frame gets an auto-bezier keyframe at the target's movement; the neighbours it
        /// rebalances come back as edits, so undo can restore them. An occupied frame is left as it
        /// is.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
            if (GetKeyframeFromFrame(frame) != null)
            {
                return results;
            }
            MovementKeyframeEditedCommandState previous = NeighborState(GetKeyframeBeforeFrame(frame));
            MovementKeyframeEditedCommandState next = NeighborState(GetKeyframeAfterFrame(frame));
            BotKeyframe keyframe = GetInsertedKeyframe(driverTarget, frame);
            AddKeyframes(new List<BotKeyframe> { keyframe });
            previous?.Recapture();
            next?.Recapture();
            results.Add(new KeyframeInsertResult(keyframe,
                previous == null ? null : new KeyframeInsertionNeighbor(previous),
                next == null ? null : new KeyframeInsertionNeighbor(next)));
            return results;
        }

        private MovementKeyframeEditedCommandState NeighborState(BotKeyframe neighbor)
        {
            return neighbor == null ? null : new MovementKeyframeEditedCommandState(neighbor as MovementKeyframe);
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            return new MovementKeyframe(this, frame, (driverTarget as MovementDriverTarget).targetMovement, true);
        }

        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            MovementAnimationTrack track = new MovementAnimationTrack(animatable, parentClip);
            track.AddKeyframes(GetAllKeyframes().ConvertAll(k => k.CreateClone(track)));
            return track;
        }
    }
}
