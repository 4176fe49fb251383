/*
 * Splits the track of a multi-dimension animatable into one movement track per dimension and
 * recombines them. A target at a playtime is assembled dimension by dimension, with home movements
 * filling gaps. Curves are cut at every frame where any dimension has a keyframe. Keyframe inserts
 * and clones are passed to the internal tracks by index, and internal track i always matches entry
 * i of the dimensional targets.
 */
using System.Collections.Generic;
using System.Linq;
using BotTangoSerial;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// The track of an animatable with several dimensions: one internal movement track for each
    /// dimension, which holds that dimension's keyframes. Its curves run between the frames where
    /// any dimension has a keyframe, so that every dimension's piece spans the same time.
    /// </summary>
    public class DimensionalAnimationTrack : BotAnimationTrack
    {
        public List<MovementAnimationTrack> internalTracks = new List<MovementAnimationTrack>();

        public DimensionalAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
        {
            // The animatable must be an IDimensionalAnimatable; a ColorLight gives three tracks,
            // one each for red, green and blue.
            for (int i = 0; i < (animatable as IDimensionalAnimatable).GetNumberOfTotalDimensions(); i++)
            {
                // Each internal track points back to this track.
                internalTracks.Add(new MovementAnimationTrack(animatable, parentClip) { parentDimensionalTrack = this });
            }
        }

        public MovementAnimationTrack GetInternalTrackFromIndex(int index)
        {
            return internalTracks[index];
        }

        public override List<BotKeyframe> GetAllKeyframes()
        {
            return internalTracks.SelectMany(t => t.GetAllKeyframes()).ToList();
        }

        /// <summary>
        /// A dimension without keyframes stays at its home movement.
        /// </summary>
        public override IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            // The home target's list is in dimension order, so home[i] is the fallback for
            // internalTracks[i].
            List<MovementDriverTarget> home = (GetAnimatableDriver().GetHomeTarget() as DimensionalMovementDriverTarget).targetMovements;
            List<MovementDriverTarget> targets = new List<MovementDriverTarget>();
            for (int i = 0; i < internalTracks.Count; i++)
            {
                targets.Add(new MovementDriverTarget(GetAnimatableDriver(), internalTracks[i].GetMovement(playTime) ?? home[i].targetMovement));
            }
            return new DimensionalMovementDriverTarget(GetAnimatableDriver(), targets);
        }

        public override List<IMovementCurve> GetAllCurves()
        {
            List<MovementDriverTarget> home = (GetAnimatableDriver().GetHomeTarget() as DimensionalMovementDriverTarget).targetMovements;
            // For example, red keyframes at 0 and 30 and green at 0 and 20 give frames 0, 20, 30.
            // That yields two curves, 0–20 and 20–30, each built from one piece per dimension.
            // Distinct keeps a frame shared by two dimensions from producing a zero-length span.
            List<int> frames = GetAllKeyframes().Select(k => k.Frame).Distinct().OrderBy(f => f).ToList();
            List<IMovementCurve> curves = new List<IMovementCurve>();
            // With fewer than two distinct frames, no curve is made.
            for (int i = 1; i < frames.Count; i++)
            {
                List<BezierCurve> pieces = new List<BezierCurve>();
                for (int d = 0; d < internalTracks.Count; d++)
                {
                    pieces.Add(internalTracks[d].GetBezierCurveBetweenFrames(frames[i - 1], frames[i], home[d].targetMovement));
                }
                // The driver can return several curves for one reference curve, so all of them are
                // added.
                curves.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(new DimensionalCurvedDriverMovementCurve(GetAnimatableDriver(), pieces), true));
            }
            return curves;
        }

        /// <summary>
        /// Inserts into each internal track, or only into the soloed one.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
            List<MovementDriverTarget> targets = (driverTarget as DimensionalMovementDriverTarget).targetMovements;
            for (int i = 0; i < internalTracks.Count; i++)
            {
                // A null solo matches every dimension; a solo of 1 inserts only into the second
                // track. An int? set to null never equals i.
                if (soloedDimensionalIndex == null || soloedDimensionalIndex == i)
                {
                    // Each internal track holds a single dimension, so it gets no solo index of
                    // its own.
                    results.AddRange(internalTracks[i].SetKeyframeOrGetAnInsert(targets[i], frame, null));
                }
            }
            return results;
        }

        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            // The constructor builds fresh, empty internal tracks, one per dimension, so the
            // indexes line up with this track's.
            DimensionalAnimationTrack track = new DimensionalAnimationTrack(animatable, parentClip);
            for (int i = 0; i < internalTracks.Count; i++)
            {
                MovementAnimationTrack internalTrack = track.internalTracks[i];
                // Keyframes are cloned against the new internal track, so they belong to the clone
                // and not to this track.
                internalTrack.AddKeyframes(internalTracks[i].GetAllKeyframes().ConvertAll(k => k.CreateClone(internalTrack)));
            }
            return track;
        }
    }
}
