/*
 * Checks what a clip gathers from its tracks: the targets it yields at a play time, the movement
 * curves it builds, and which tracks it sets aside as invalid. Each test gets its own
 * RunningStudio, which is disposed afterwards, and the constructor selects the clip in
 * AnimationManager before any track is made. The Track helper creates a track, adds it to the clip
 * and only then keys it. The order matters because each keyframe is built with the track it
 * belongs to. All tests share the "Engine" collection, so xunit runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

/// <summary>
/// A 30 fps clip of 60 frames with a track of each kind.
/// </summary>
[Collection("Engine")]
public class ClipTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    /// <summary>
    /// At 30 fps, 60 frames last 2 s: frame 15 falls at 0.5 s and frame 30 at 1 s.
    /// </summary>
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 60);
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    private readonly ColorLight eye = new ColorLight("Eye", "eye", Color.black);
    private readonly OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
    private readonly TriggerEvent pop = new TriggerEvent("Pop", "pop");

    public ClipTests()
    {
        AnimationManager.Instance.SelectAnimationClip(clip);
    }

    /// <summary>
    /// The keyframe factory receives the new track because every keyframe is constructed with its
    /// owning track.
    /// </summary>
    private BotAnimationTrack Track(IAnimatable animatable, Func<BotAnimationTrack, List<BotKeyframe>> keyframes)
    {
        BotAnimationTrack track = animatable.CreateNewTrack(clip);
        clip.AddTrack(track);
        track.AddKeyframes(keyframes(track));
        return track;
    }

    [Fact]
    public void ClipGivesEveryTracksTargetAtAPlaytimeAndItsCurves()
    {
        Track(motor, t => new List<BotKeyframe> { new MovementKeyframe(t, 0, 0f, true), new MovementKeyframe(t, 30, 1f, true) });
        // The colour track is built by hand because its keys go on its inner per-dimension tracks,
        // not on the outer track.
        DimensionalAnimationTrack eyeTrack = eye.CreateNewTrack(clip) as DimensionalAnimationTrack;
        clip.AddTrack(eyeTrack);
        // Index 0 is red and index 1 is green, as the colour asserted at 0.5 s shows; the third
        // dimension gets no keys and reads 0.
        MovementAnimationTrack red = eyeTrack.GetInternalTrackFromIndex(0), green = eyeTrack.GetInternalTrackFromIndex(1);
        red.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(red, 0, 0f, true), new MovementKeyframe(red, 30, 1f, true) });
        // Green's only key is at frame 15, so at 0.5 s it reads 0.5.
        green.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(green, 15, 0.5f, true) });
        Track(lamp, t => new List<BotKeyframe> { new OnOffKeyframe(t, 0, false), new OnOffKeyframe(t, 15, true) });
        Track(pop, t => new List<BotKeyframe> { new TriggerKeyframe(t, 15) });

        // At 0.5 s the motor is halfway from 0 to 1, red is halfway from 0 to 1, the lamp has been
        // on since frame 15, and the trigger sits exactly on its frame.
        List<IAnimatableDriverTarget> targets = clip.GetTargetsForPlaytime(0.5f);
        Assert.Equal(0.5f, targets.OfType<MovementDriverTarget>().Single().targetMovement, 3);
        Assert.Equal(new Color(0.5f, 0.5f, 0f), ColorDriverTargetUtil.DimensionalTargetToColor(targets.OfType<DimensionalMovementDriverTarget>().Single()));
        Assert.True(targets.OfType<OnOffDriverTarget>().Single().on);
        Assert.Single(targets.OfType<TriggerDriverTarget>());
        // At 0.4 s, before frame 15, no trigger target is present, because a trigger exists only
        // at its instant.
        Assert.DoesNotContain(clip.GetTargetsForPlaytime(0.4f), t => t is TriggerDriverTarget);

        List<IMovementCurve> curves = clip.GetAllCurves();
        Assert.Equal(motor, curves.OfType<CurvedDriverMovementCurve>().Single().GetHardwareEffectors().Single());
        // One on/off curve is built per lamp key: frame 0 and frame 15, which is 0.5 s.
        Assert.Equal(new[] { 0f, 0.5f }, curves.OfType<OnOffEffectorMovementCurve>().Select(c => c.GetStartTimeInSeconds()));
        Assert.Equal(0.5f, curves.OfType<TriggerEffectorMovementCurve>().Single().GetStartTimeInSeconds());
        // The colour's curves run between the frames where any of its dimensions has a key.
        List<DimensionalCurvedDriverMovementCurve> eyeCurves = curves.OfType<DimensionalCurvedDriverMovementCurve>().ToList();
        // Red has keys on frames 0 and 30 and green on frame 15, so the eye's curves cover 0–500
        // ms and 500–1000 ms.
        Assert.Equal(new[] { (0L, 500L), (500L, 500L) }, eyeCurves.Select(c => (c.GetStartTimeInMS(), c.GetDurrationInMS())));
        DimensionalMovementDriverTarget eyeAt = eyeCurves[1].GetDriverTargetForPlaybackTimeInMS(750) as DimensionalMovementDriverTarget;
        // At 750 ms, red on the second curve matches the red track at 0.75 s, and green holds its
        // single key's 0.5.
        Assert.Equal(red.GetMovement(0.75f).Value, eyeAt.targetMovements[0].targetMovement, 3);
        Assert.Equal(0.5f, eyeAt.targetMovements[1].targetMovement);
    }

    [Fact]
    public void TrackOfAnAnimatableDrivenByAnotherTracksAnimatableIsInvalid()
    {
        BotAnimationTrack motorTrack = Track(motor, t => new List<BotKeyframe> { new MovementKeyframe(t, 0, 1f, true) });
        // The mixer's only pose drives the motor, so the mixer is an animatable that drives the
        // motor track's animatable.
        PoseMixer mixer = new PoseMixer("Face", new List<TargetPose> { new TargetPose("Open", new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), 1f) }) });
        Assert.Contains(motorTrack, clip.GetValidTracks());
        // Adding a mixer track is enough to invalidate the motor track, even though the mixer
        // track has no keys.
        Track(mixer, t => new List<BotKeyframe>());

        Assert.Equal(motorTrack, clip.GetInvalidAnimationTracks().Single());
        // At 0 s only the mixer's dimensional target comes back, because the invalid motor track
        // contributes nothing.
        Assert.IsType<DimensionalMovementDriverTarget>(clip.GetTargetsForPlaytime(0f).Single());
    }

    public void Dispose()
    {
        studio.Dispose();
    }
}
