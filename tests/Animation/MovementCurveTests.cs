/*
 * Builds each kind of movement curve directly on a motor's or a lamp's driver and checks its
 * rules: rounding, trimming, offsetting, range tests, sampling, and conversion to keyframes on a
 * 30 fps clip. Curved and dimensional curves hold Bézier ends in seconds. On/off and trigger
 * curves hold a single instant. No studio runs, so each test stands on the curves alone.
 */
using System.Collections.Generic;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using Xunit;

/// <summary>
/// The rules of each kind of movement curve: trim, offset, range and conversion to keyframes.
/// </summary>
public class MovementCurveTests
{
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 90);

    /// <summary>
    /// The handles coincide with the ends, so the value rises linearly from 0 at start to 1 at end.
    /// </summary>
    private static BezierCurve Line(float start, float end)
    {
        return new BezierCurve(new Point(start, 0f), new Point(0f, 0f), new Point(end, 1f), new Point(0f, 0f));
    }

    [Fact]
    public void CurvedCurveRoundsItsOwnCopyOfTheEnds()
    {
        BezierCurve given = new BezierCurve(new Point(0.12345f, 0.123456f), new Point(0f, 0f), new Point(1.00049f, 1f), new Point(0f, 0f));
        CurvedDriverMovementCurve curve = new CurvedDriverMovementCurve(motor.GetAnimatableDriver(), given);
        // X is rounded to 3 places and Y to 4, so 1.00049 becomes 1 and 0.123456 becomes 0.1235.
        Assert.Equal((0.123f, 0.1235f, 1f), (curve.bezierCurve.Start.X, curve.bezierCurve.Start.Y, curve.bezierCurve.End.X));
        // The Bézier passed in keeps its unrounded value, so the curve rounds a copy of its own.
        Assert.Equal(0.12345f, given.Start.X);
    }

    [Fact]
    public void CurvedCurveTrimsOffsetsChecksRangeAndBecomesTwoKeys()
    {
        CurvedDriverMovementCurve curve = new CurvedDriverMovementCurve(motor.GetAnimatableDriver(), Line(0f, 2f));
        // Trimming the 0–2 s line to 0.5–1.5 s keeps values 0.25 and 0.75 and rebases the times to
        // run from 0 to 1 s.
        curve.Trim(0.5f, 1.5f, true);
        Assert.Equal((0f, 1f), (curve.bezierCurve.Start.X, curve.bezierCurve.End.X));
        Assert.Equal(0.25f, curve.bezierCurve.Start.Y, 3);
        Assert.Equal(0.75f, curve.bezierCurve.End.Y, 3);

        // A curve starting after the trim start keeps its lead-in.
        CurvedDriverMovementCurve later = new CurvedDriverMovementCurve(motor.GetAnimatableDriver(), Line(1f, 2f));
        later.Trim(0.5f, 3f, true);
        Assert.Equal((0.5f, 1.5f), (later.GetStartTimeInSeconds(), later.bezierCurve.End.X));
        // Shifting by 250 ms moves the 0.5–1.5 s curve to start at 750 ms, with a duration of 1000
        // ms.
        later.OffsetStartTimeInMS(250);
        Assert.Equal((750L, 1000L), (later.GetStartTimeInMS(), later.GetDurrationInMS()));

        // In range up to and including its end; from its start, exclusive.
        Assert.True(later.FallsInRange(1.75f, 3f));
        Assert.False(later.FallsInRange(0f, 0.75f));
        Assert.False(later.FallsInRange(1.76f, 3f));

        MovementAnimationTrack track = new MovementAnimationTrack(motor, clip);
        List<BotKeyframe> keys = new CurvedDriverMovementCurve(motor.GetAnimatableDriver(), new BezierCurve(new Point(1.02f, 0f), new Point(0.3f, 0.1f), new Point(2f, 1f), new Point(-0.3f, 0f))).ConvertToKeyframes(track);
        // 1.02 s × 30 = 30.6 rounds to frame 31, and 2 s is frame 60.
        Assert.Equal(new[] { 31, 60 }, keys.Select(k => k.Frame));
        Assert.Equal((0.3f, 0.1f, -0.3f), ((keys[0] as MovementKeyframe).OutTangent.X, (keys[0] as MovementKeyframe).OutTangent.Y, (keys[1] as MovementKeyframe).InTangent.X));
    }

    [Fact]
    public void DimensionalCurveTrimsEveryDimensionAlikeAndMakesNoKeys()
    {
        DimensionalCurvedDriverMovementCurve curve = new DimensionalCurvedDriverMovementCurve(motor.GetAnimatableDriver(), new List<BezierCurve> { Line(0f, 2f), Line(0f, 2f) });
        // The second dimension ends at 0.5, so at 1 s it is at 0.25 while the first is at 0.5.
        curve.bezierCurves[1].End = new Point(2f, 0.5f);
        curve.Trim(1f, 2f, true);
        Assert.Equal(new[] { 0.5f, 0.25f }, curve.bezierCurves.Select(c => c.Start.Y));
        Assert.Equal((0L, 1000L), (curve.GetStartTimeInMS(), curve.GetDurrationInMS()));
        // A dimensional curve gives null rather than an empty list of keys.
        Assert.Null(curve.ConvertToKeyframes(new MovementAnimationTrack(motor, clip)));
    }

    [Fact]
    public void OnOffAndTriggerCurvesAreInstantsThatOnlyShiftOnTrim()
    {
        OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
        OnOffEffectorMovementCurve onOff = new OnOffEffectorMovementCurve(lamp.GetAnimatableDriver(), true, 1.03f);
        TriggerEffectorMovementCurve trigger = new TriggerEffectorMovementCurve(lamp.GetAnimatableDriver(), 1.03f);
        foreach (IMovementCurve curve in new IMovementCurve[] { onOff, trigger })
        {
            // Unlike a curved curve, an instant falls in a range that starts at it, and not in one
            // that ends at it.
            Assert.True(curve.FallsInRange(1.03f, 2f));
            Assert.False(curve.FallsInRange(0f, 1.03f));
            // 1.03 s × 30 = 30.9 rounds to frame 31.
            Assert.Equal(31, curve.ConvertToKeyframes(new OnOffAnimationTrack(lamp, clip)).Single().Frame);
            curve.Trim(1f, 1.01f, true);
            curve.OffsetStartTimeInMS(1000);
            // Trimming from 1 s leaves the instant 30 ms after the trim start, even though it lies
            // past 1.01, and the 1000 ms offset then brings it to 1030 ms.
            Assert.Equal(1030L, curve.GetStartTimeInMS());
        }
        // The on/off state holds from its time on; the trigger is there only at its instant.
        Assert.True((onOff.GetDriverTargetForPlaybackTimeInMS(5000) as OnOffDriverTarget).on);
        Assert.Null(onOff.GetDriverTargetForPlaybackTimeInMS(1000));
        // One millisecond after its instant, the trigger is gone.
        Assert.Null(trigger.GetDriverTargetForPlaybackTimeInMS(1031));
        Assert.IsType<TriggerDriverTarget>(trigger.GetDriverTargetForPlaybackTimeInMS(1030));

        // Between whole milliseconds (frame 1 at 30 fps), each is there at the millisecond it starts in.
        foreach (IMovementCurve curve in new IMovementCurve[] { new OnOffEffectorMovementCurve(lamp.GetAnimatableDriver(), true, 1f / 30), new TriggerEffectorMovementCurve(lamp.GetAnimatableDriver(), 1f / 30) })
        {
            Assert.NotNull(curve.GetDriverTargetForPlaybackTimeInMS(curve.GetStartTimeInMS()));
        }
    }
}
