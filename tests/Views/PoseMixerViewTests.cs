/*
 * Drives a pose mixer's panel through simulated pointer presses and checks the effects on the
 * selected clip, the motor view, the serial board and the pose selection. A motor and a two-pose
 * mixer are set up, and the mixer gets a track with one keyframe on its first internal track. Once
 * the board is synced and the motor is live, selecting the mixer builds the panel rows. Slider
 * drags, undo and redo, and details clicks with modifier keys are then checked in turn on that
 * same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The xUnit collection keeps these tests from running in parallel with others that share the
/// engine singletons such as PartDepot and StudioUndo.
/// </summary>
[Collection("Engine")]
public class PoseMixerViewTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    private readonly MotorView view = new GameObject("Jaw", typeof(MotorView)).GetComponent<MotorView>();
    private TestBoard board;

    [Fact]
    public void SlidersJogTheMixerEditTheSelectedKeyframeAsOneUndoStepAndClicksSelectPoses()
    {
        // The motor is linked to its view and registered before the poses are built, so the
        // movement the mixer sets can reach view.movement.
        motor.partView = view;
        PartDepot.Instance.parts.Add(motor);
        // Open also holds an on/off event, which an instant jog of the mixer does not stop.
        TargetPose open = new TargetPose("Open", new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), 1f), new OnOffDriverTarget(new OnOffEvent("Lamp", "lamp").GetAnimatableDriver(), true) });
        TargetPose shut = new TargetPose("Shut", new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), 0f) });
        PoseMixer mixer = new PoseMixer("Face", new List<TargetPose> { open, shut });
        BotAnimationClip clip = new BotAnimationClip(30, 60);
        DimensionalAnimationTrack track = mixer.CreateNewTrack(clip) as DimensionalAnimationTrack;
        clip.AddTrack(track);
        MovementAnimationTrack openTrack = track.GetInternalTrackFromIndex(0);
        MovementKeyframe keyframe = new MovementKeyframe(openTrack, 0, 0.2f, true);
        openTrack.AddKeyframes(new List<BotKeyframe> { keyframe });
        AnimationManager.Instance.SelectAnimationClip(clip);
        board = AnimationBoards.Synced(SerialCommsManager.Instance.GetDefaultController());
        motor.RegisterWithSerialController(SerialCommsManager.Instance.GetDefaultController());
        motor.SetLive(true);
        board.WaitFor(raw => raw.StartsWith("r"));

        // Selecting the mixer and stepping one frame is what fills the panel, and only active rows
        // are kept because unused subcells stay inactive.
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(mixer);
        EngineLoop.Step(0.02f);
        PoseMixerViewSubcell[] rows = Scene.poseMixerPanel.GetComponentsInChildren<PoseMixerViewSubcell>().Where(r => r.gameObject.activeSelf).ToArray();
        Assert.Equal(new[] { "Open", "Shut" }, rows.Select(r => r.GetComponentsInChildren<TextMeshProUGUI>()[0].text));

        // Open's slider (x -50..150 on the first row, y 0) is pressed at 0.4 and dragged to 0.7:
        // the keyframe at frame 0 follows, as one undo step.
        EventSystem.Press(new Vector2(30f, 0f));
        // The slider spans x -50..150, so the press at 30 gives (30+50)/200 = 0.4 and the move to
        // 90 gives 140/200 = 0.7.
        EventSystem.MoveTo(new Vector2(90f, 0f));
        EventSystem.Release(new Vector2(90f, 0f));
        Assert.Equal("0.70", rows[0].GetComponentsInChildren<TextMeshProUGUI>()[1].text);
        Assert.Equal(0.7f, keyframe.Movement);
        // The view's movement differs from the keyframe's 0.7, so it shows the mixer's combined
        // output rather than the raw slider value.
        Assert.Equal(0.85f, view.movement, 3);
        // These two waits are checked one after the other, so the order in which the board
        // receives the lines matters.
        Assert.Equal("sCI,9,700", board.WaitFor(raw => raw.StartsWith("sCI,9,")));
        Assert.Equal("sCI,9,850", board.WaitFor(raw => raw.StartsWith("sCI,9,")));
        // A single Undo brings the keyframe back to 0.2 from 0.7, which shows the whole drag was
        // recorded as one step.
        StudioUndo.Instance.Undo();
        Assert.Equal(0.2f, keyframe.Movement);
        StudioUndo.Instance.Redo();
        Assert.Equal(0.7f, keyframe.Movement);

        // Shut (the row under, y -30) has no keyframe at frame 0: sliding it edits nothing.
        Click(new Vector2(50f, -30f));
        // The click at x 50 sets Shut's slider to (50+50)/200 = 0.5.
        Assert.Equal(0.5f, rows[1].GetComponentInChildren<Slider>().value);
        Assert.Equal(0, track.GetInternalTrackFromIndex(1).GetKeyframeCount());
        // This Undo reverts the redone Open drag, so the Shut click added no undo step of its own.
        StudioUndo.Instance.Undo();
        Assert.Equal(0.2f, keyframe.Movement);

        // A press on a row's details (left of its slider) selects its pose.
        SelectionSet poses = StudioSelectionManager.Instance.BlendTargetSelectionSet;
        Click(new Vector2(-140f, -30f));
        Assert.True(poses.itemIsSelected(shut) && !poses.itemIsSelected(open));
        // A shift-click adds Open to the selection and keeps Shut, while a control-click on Shut
        // later removes only Shut.
        Input.SetKey(KeyCode.LeftShift, true);
        Click(new Vector2(-140f, 0f));
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.True(poses.itemIsSelected(open) && poses.itemIsSelected(shut));
        Assert.True(rows[0].GetComponentInChildren<JalveVio.Core.Transitionable.TweenedTransitionableObject>().gameObject.activeSelf);
        Input.SetKey(KeyCode.LeftControl, true);
        Click(new Vector2(-140f, -30f));
        Input.SetKey(KeyCode.LeftControl, false);
        Assert.True(poses.itemIsSelected(open) && !poses.itemIsSelected(shut));
    }

    private static void Click(Vector2 position)
    {
        EventSystem.Press(position);
        EventSystem.Release(position);
    }

    public void Dispose()
    {
        // board is still null if the test fails before the sync, so the null check lets the studio
        // be disposed anyway.
        board?.Dispose();
        studio.Dispose();
    }
}
