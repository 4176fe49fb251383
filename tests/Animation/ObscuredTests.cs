/*
 * Checks that a clip keeps only one track among tracks whose animatables name each other as
 * siblings. A minimal animatable that is its own driver, returns its sibling list and builds a
 * movement track for itself is added three times to one clip, and the clip's valid tracks are
 * compared by their animatables.
 */
using System.Collections.Generic;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using Xunit;

public class ObscuredTests
{
    /// <summary>
    /// An animatable that is its own driver and moves together with its siblings, as the nodes of
    /// one chain do.
    /// </summary>
    private class SiblingAnimatable : IAnimatable, IAnimatableDriver
    {
        /// <summary>
        /// Filled by the test after construction; the same list object is returned as the sibling
        /// set, so later additions show through.
        /// </summary>
        public List<IAnimatable> siblings = new List<IAnimatable>();

        public IAnimatableDriver GetAnimatableDriver() => this;
        /// <summary>
        /// The one member that builds something real: the clip stores this track, whose animatable
        /// is this object, so the valid tracks can be compared by animatable.
        /// </summary>
        public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip) => new MovementAnimationTrack(this, parentClip);
        public ILiveControlMap CreateNewControlMap() => null;
        public IAnimatable GetAnimatable() => this;
        public void ExpressTarget(IAnimatableDriverTarget driverTarget) { }
        public IAnimatableDriverTarget GetCurrentTarget() => null;
        public IAnimatableDriverTarget GetHomeTarget() => null;
        public IAnimatableDriverTarget GetMinimumTarget() => null;
        public IAnimatableDriverTarget GetMaximumTarget() => null;
        public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget) => null;
        public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget) => null;
        public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true) => new List<IMovementCurve>();
        public List<IAnimatable> GetAllSiblingAnimatables() => siblings;
        public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings) => new List<IAnimatable>();
        public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget target, bool includeSiblings) => new List<IAnimatableDriverTarget>();
        public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors) => new List<IHardwareEffector>();
        public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve) => null;
    }

    [Fact]
    public void OnlyTheFirstOfSiblingTracksIsValid()
    {
        SiblingAnimatable a = new SiblingAnimatable(), b = new SiblingAnimatable(), c = new SiblingAnimatable();
        // Each of the three lists the other two, so the sibling relation holds whichever track the
        // clip checks from.
        a.siblings.AddRange(new[] { b, c });
        b.siblings.AddRange(new[] { a, c });
        c.siblings.AddRange(new[] { a, b });
        BotAnimationClip clip = new BotAnimationClip(30, 30);
        // Tracks are added in the order a, b, c; the expected result depends on this order, since
        // a is the one kept.
        foreach (IAnimatable animatable in new[] { a, b, c })
        {
            clip.AddTrack(animatable.CreateNewTrack(clip));
        }
        // With A, B, C, A was preserved and B obscured, then C preserved and A obscured.
        Assert.Equal(new IAnimatable[] { a }, clip.GetValidTracks().Select(t => t.animatable));
    }
}
