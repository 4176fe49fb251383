/*
 * Tests the rules that playback and recording depend on. The constructor puts a motor track on a
 * 30 fps, 60 frame clip named "Wave" and registers the clip with the animation manager. Samples
 * builds one curve of sample points, which three paths share: turning samples into keyframes,
 * fitting Bezier curves to points, and grouping samples into movement curves. The theory adds a
 * second clip, "Other", and checks which clip, frame and play state each combination of request
 * fields leads to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules playback and recording rest on: turning samples into keyframes, the curve fit's error
/// bound, and the API request's field combinations.
/// </summary>
[Collection("Engine")]
public class RulesTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    /// <summary>
    /// The name is what the request theory uses to find this clip.
    /// </summary>
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 60) { name = "Wave" };
    private readonly BotAnimationTrack track;

    /// <summary>
    /// Read anew on each use, from the animation manager's current player.
    /// </summary>
    private AnimationPlayer Player => AnimationManager.Instance.animationPlayer;

    public RulesTests()
    {
        PartDepot.Instance.parts.Add(motor);
        EngineLoop.Step(0.02f);
        track = motor.CreateNewTrack(clip);
        clip.AddTrack(track);
        // Only clips in this list can be found by name in the request theory.
        AnimationManager.Instance.animationClips.Add(clip);
    }

    /// <summary>
    /// A sample a frame over two seconds of a half sine wave from 0.1 up to 0.9 and back.
    /// </summary>
    private List<CurveGenerationSample> Samples()
    {
        // This gives 61 samples at f/30 s, covering 0 to 2 s. For example, f = 0 gives 0.1, f = 30
        // gives 0.1 + 0.8·sin(π/2) = 0.9, and f = 60 gives 0.1 again.
        return Enumerable.Range(0, 61).Select(f => new CurveGenerationSample(f / 30f,
            new MovementDriverTarget(motor.GetAnimatableDriver(), 0.1f + 0.8f * Mathf.Sin(Mathf.PI * f / 60f)))).ToList();
    }

    [Fact]
    public void SamplesBecomeKeyframesOnTheTrackThatReplayThem()
    {
        // The generator returns keyframes grouped by track, built with an error of 0.035, and this
        // takes the ones for this track.
        List<BotKeyframe> keys = new SamplesToKeyframesGenerator(Samples(), track, 0.035f).GenerateKeyframes()[track];
        track.AddKeyframes(keys);

        Assert.Equal((0, 60), (keys.First().Frame, keys.Last().Frame));
        // The frames in their sorted distinct order must equal the frames as generated, so they
        // rise strictly, with no repeats.
        Assert.Equal(keys.Select(k => k.Frame).Distinct().OrderBy(f => f), keys.Select(k => k.Frame));
        foreach (CurveGenerationSample sample in Samples())
        {
            float played = clip.GetTargetsForPlaytime(sample.timeInSeconds).OfType<MovementDriverTarget>().Single().targetMovement;
            // Each sample must replay within 0.05 of its value, which allows for the 0.035
            // generation error.
            Assert.InRange(played - (sample.driverTarget as MovementDriverTarget).targetMovement, -0.05f, 0.05f);
        }
    }

    [Fact]
    public void CurveFitKeepsEverySampleWithinTheErrorAndALooserErrorNeedsFewerCurves()
    {
        List<Vector2> points = Samples().Select(s => new Vector2(s.timeInSeconds, (s.driverTarget as MovementDriverTarget).targetMovement)).ToList();
        burningmime.curves.CubicBezier[] fitted = burningmime.curves.CurveFit.Fit(points, 0.01f);

        foreach (Vector2 point in points)
        {
            // The distance to a curve is estimated as the nearest of 201 points, sampled at t =
            // i/200, on each fitted curve.
            float nearest = fitted.Min(c => Enumerable.Range(0, 201).Min(i => Vector2.Distance(c.Sample(i / 200f), point)));
            Assert.True(nearest <= 0.01f, $"{point} is {nearest} off");
        }
        int tight = new SamplesToMovementCurveGenerator(Samples()).ConvertSamplesToCurves(0.001f).Count;
        int loose = new SamplesToMovementCurveGenerator(Samples()).ConvertSamplesToCurves(0.2f).Count;
        // A stricter error (0.001) must need more curves than a looser one (0.2), and the looser
        // fit still needs at least one.
        Assert.True(tight > loose && loose >= 1, $"{tight} vs {loose}");
    }

    /// <summary>
    /// From a stopped player on another clip at frame 0 (both clips animate the motor): request fields (clip "Wave", "Other" or
    /// none; play; time in ms; record) and the clip, frame and state they lead to.
    /// </summary>
    [Theory]
    [InlineData("Wave", null, null, null, "Wave", 0, "stopped")]
    [InlineData("Wave", null, 500L, null, "Wave", 15, "stopped")]
    [InlineData("Wave", true, 500L, null, "Wave", 15, "playing")]
    [InlineData("Wave", true, 500L, true, "Wave", 15, "recording")]
    [InlineData("Wave", true, null, null, "Wave", 0, "playing")]
    [InlineData("Wave", null, null, true, "Wave", 0, "recording")]
    [InlineData("Other", true, 500L, null, "Other", 15, "playing")]
    [InlineData(null, true, 500L, null, "Other", 15, "playing")]
    [InlineData(null, true, 500L, false, "Other", 15, "stopped")]
    [InlineData(null, null, 500L, true, "Other", 15, "recording")]
    [InlineData(null, true, null, null, "Other", 0, "playing")]
    [InlineData(null, null, null, true, "Other", 0, "recording")]
    [InlineData(null, false, null, null, "Other", 0, "stopped")]
    public void EachRequestFieldCombinationSelectsSeeksPlaysOrRecords(string clipName, bool? play, long? timeInMS, bool? record, string selected, int frame, string state)
    {
        BotAnimationClip other = new BotAnimationClip(30, 60) { name = "Other" };
        AnimationManager.Instance.animationClips.Add(other);
        BotAnimationTrack otherTrack = motor.CreateNewTrack(other);
        other.AddTrack(otherTrack);
        foreach (BotAnimationTrack motorTrack in new[] { track, otherTrack })
        {
            // Both clips ramp from 0 at frame 0 to 1 at frame 60.
            motorTrack.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(motorTrack, 0, 0f, true), new MovementKeyframe(motorTrack, 60, 1f, true) });
        }
        AnimationManager.Instance.SelectAnimationClip(other);
        ControlSchemeManager.Instance.SetActiveControlScheme(ControlSchemeManager.Instance.CreateNewControlScheme());

        new AnimationStateChangeRequest
        {
            // A null or unknown clip name gives a null targetClip, which the null-name rows expect
            // to leave "Other" selected.
            targetClip = AnimationManager.Instance.animationClips.FirstOrDefault(c => c.name == clipName),
            shouldPlay = play,
            targetTimeInMS = timeInMS,
            shouldRecord = record
        }.Excecute();
        // 500 ms at 30 fps is frame 15. The range up to frame + 2 allows for a player that has
        // already moved on a few frames.
        RunningStudio.Until(() => !Player.PrePlayJogging && Player.Playing == (state != "stopped"), 3000);
        Assert.InRange(Player.selectedFrame, frame, frame + 2);

        Assert.Equal(selected, AnimationManager.Instance.selectedAnimationClip.name);
        Assert.Equal(state == "recording", Player.Recording);
    }

    [Fact]
    public void ASeekThatEndsAtOnceStillStartsThePlayItAsksFor()
    {
        BotAnimationClip empty = new BotAnimationClip(30, 60) { name = "Empty" };
        AnimationManager.Instance.animationClips.Add(empty);
        AnimationManager.Instance.SelectAnimationClip(empty);

        // The clip has no tracks, so there is nothing to jog to at the 500 ms seek.
        new AnimationStateChangeRequest { targetTimeInMS = 500, shouldPlay = true }.Excecute();
        // Playing has to be true as soon as Excecute returns, before any step has run.
        Assert.True(Player.Playing);
        RunningStudio.Until(() => Player.selectedFrame > 20, 3000);
    }

    public void Dispose()
    {
        studio.Dispose();
    }
}
