/*
 * Tests that recording a take through a control scheme writes the stick's input into the clip. The
 * constructor gives the motor a flat track on the selected clip and adds a gamepad with one stick
 * axis. Record wires that axis through an input provider and a control map into a new active
 * scheme, then steps the studio until recording ends. Each test then reads the clip's movement
 * target at given seconds. The studio and input system are shared, so Dispose removes the pad and
 * disposes the studio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

/// <summary>
/// Recording a 30 fps, 60 frame clip whose motor rests at 0, with a gamepad stick held fully over,
/// under each capture behaviour of the scheme.
/// </summary>
[Collection("Engine")]
public class RecordTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    private readonly InputDevice pad = new InputDevice("Gamepad1");
    private readonly AxisControl stickX;
    /// <summary>
    /// 60 frames at 30 fps is two seconds, so MotorAt(2f) reads the clip's last frame.
    /// </summary>
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 60);

    public RecordTests()
    {
        stickX = new AxisControl("leftStickX", "Left Stick X", pad, -1f, 1f);
        pad.allControls.Add(stickX);
        InputSystem.AddDevice(pad);
        motor.partView = new GameObject("Jaw", typeof(MotorView)).GetComponent<MotorView>();
        PartDepot.Instance.parts.Add(motor);
        EngineLoop.Step(0.02f);
        BotAnimationTrack track = motor.CreateNewTrack(clip);
        clip.AddTrack(track);
        // Both keys hold 0 over frames 0 to 60, so any other value read back can only come from a
        // recorded take.
        track.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(track, 0, 0f, true), new MovementKeyframe(track, 60, 0f, true) });
        AnimationManager.Instance.SelectAnimationClip(clip);
    }

    private float MotorAt(float seconds)
    {
        // Single throws unless the clip gives exactly one movement target at that time, which
        // holds while the motor is its only track.
        return clip.GetTargetsForPlaytime(seconds).OfType<MovementDriverTarget>().Single().targetMovement;
    }

    /// <summary>
    /// Records with the stick at 1 from the given frame on; blending is 15 frames each way. Record
    /// is asked for again at askAgainFrame, if given.
    /// </summary>
    private void Record(ControlScheme.CaptureBehavior capture, int inputFrame, int askAgainFrame = -1)
    {
        ControlScheme scheme = ControlSchemeManager.Instance.CreateNewControlScheme();
        ILiveControlMap map = motor.CreateNewControlMap();
        ControlMapInputProvider_InputSystem provider = new ControlMapInputProvider_InputSystem();
        provider.Initialize();
        provider.RecieveControl(stickX);
        // The provider goes into the map's input slot 0.
        map.RecieveInputProvider(provider, 0);
        scheme.RegisterControlMap(map);
        scheme.captureBehavior = capture;
        scheme.blendInOut = true;
        ControlSchemeManager.Instance.SetActiveControlScheme(scheme);
        AnimationPlayer player = AnimationManager.Instance.animationPlayer;

        player.StartRecord();
        // The stick moves only once the player is playing and has reached inputFrame. With
        // OnFirstInput, that frame is where capture can start, e.g. frame 20 is 0.667 s.
        RunningStudio.Until(() => player.Playing && player.selectedFrame >= inputFrame);
        stickX.value = 1f;
        if (askAgainFrame >= 0)
        {
            RunningStudio.Until(() => player.selectedFrame >= askAgainFrame);
            player.StartRecord();
        }
        // Recording ends by itself here, so this waits until the take is complete.
        RunningStudio.Until(() => !player.Recording);
    }

    [Fact]
    public void ImmediateCaptureBlendsFromTheAnimationIntoTheInputAndBackOut()
    {
        Record(ControlScheme.CaptureBehavior.Immediate, 0);
        // With the input from frame 0 and 15 frame blends, the take starts at the animation's 0,
        // is fully at 1 by 1 s (frame 30), and is back to 0 at 2 s (frame 60).
        Assert.Equal((0f, 1f, 0f), (MotorAt(0f), MotorAt(1f), MotorAt(2f)), new RoundedTuple());

        // One undo step takes the whole take back.
        StudioUndo.Instance.Undo();
        Assert.Equal(2, clip.GetAnimationTrackForAnimatable(motor).GetAllKeyframes().Count);
        Assert.Equal(0f, MotorAt(1f));
    }

    [Fact]
    public void FirstInputCaptureStartsAtTheInputAndStillBlendsOut()
    {
        Record(ControlScheme.CaptureBehavior.OnFirstInput, 20);
        // The input comes at frame 20. At 0.6 s (frame 18) the clip is still the animation's 0,
        // and 1.4 s (frame 42) is more than 15 frames past the input, so it reads the full 1.
        Assert.Equal((0f, 1f, 0f), (MotorAt(0.6f), MotorAt(1.4f), MotorAt(2f)), new RoundedTuple());
    }

    [Fact]
    public void ARecordAskedForWhileRecordingOrPlayingChangesNothing()
    {
        // The take keeps its recorder, so it still holds the input from frame 0.
        Record(ControlScheme.CaptureBehavior.Immediate, 0, 30);
        // 0.8 s is frame 24; the value is compared to one decimal place.
        Assert.Equal(1f, MotorAt(0.8f), 1);
        StudioUndo.Instance.Undo();

        // Plain playback records nothing.
        AnimationPlayer player = AnimationManager.Instance.animationPlayer;
        player.StartPlay();
        RunningStudio.Until(() => player.Playing && player.selectedFrame >= 10);
        player.StartRecord();
        // The player is playing, so the request is ignored and no recording starts.
        Assert.False(player.Recording);
        RunningStudio.Until(() => !player.Playing);
        // Still only the two original keys: the playback wrote nothing to the track.
        Assert.Equal(2, clip.GetAnimationTrackForAnimatable(motor).GetAllKeyframes().Count);
    }

    [Fact]
    public void RehearsalRecordsNothing()
    {
        Record(ControlScheme.CaptureBehavior.Rehersal, 0);
        // The track still has only its two original keys after a rehearsal take.
        Assert.Equal(2, clip.GetAnimationTrackForAnimatable(motor).GetAllKeyframes().Count);
        Assert.Equal(0f, MotorAt(1f));
    }

    /// <summary>
    /// Compares recorded values to a tenth.
    /// </summary>
    private class RoundedTuple : IEqualityComparer<(float, float, float)>
    {
        public bool Equals((float, float, float) a, (float, float, float) b)
        {
            // Each of the three items must be within 0.1 of its counterpart.
            return Math.Abs(a.Item1 - b.Item1) < 0.1f && Math.Abs(a.Item2 - b.Item2) < 0.1f && Math.Abs(a.Item3 - b.Item3) < 0.1f;
        }

        /// <summary>
        /// The hash is constant, so every pair lands together and Equals alone decides.
        /// </summary>
        public int GetHashCode((float, float, float) value) => 0;
    }

    public void Dispose()
    {
        // The pad leaves the input system before the studio is torn down.
        InputSystem.RemoveDevice(pad);
        studio.Dispose();
    }
}
