/*
 * Covers keyframes on one motor track: adding, moving, removing and inserting them, together with
 * their undo states, raised events, automatic Bézier handles and lookups by frame or play time. It
 * also covers markers, which a track allows one per frame. Undo needs each change made on the
 * track first, then registered with StudioUndo as a command state, so Undo and Redo walk those
 * states in stack order. The events checked are those the RunningStudio records for the test. Key
 * only constructs a keyframe bound to the track; it is on the track only after AddKeyframes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using Xunit;

/// <summary>
/// Keyframes and markers on a motor's track in a 30 fps clip of 90 frames.
/// </summary>
[Collection("Engine")]
public class KeyframeTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    /// <summary>
    /// At 30 fps, 90 frames last 3 s, and frame 30 falls at 1 s.
    /// </summary>
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 90);
    private readonly MovementAnimationTrack track;

    public KeyframeTests()
    {
        AnimationManager.Instance.SelectAnimationClip(clip);
        track = motor.CreateNewTrack(clip) as MovementAnimationTrack;
        clip.AddTrack(track);
    }

    private MovementKeyframe Key(int frame, float movement)
    {
        return new MovementKeyframe(track, frame, movement, true);
    }

    private float MovementAt(float playTime)
    {
        // Reads the movement the track gives at a play time in seconds.
        return (track.GetDriverTarget(playTime) as MovementDriverTarget).targetMovement;
    }

    [Fact]
    public void KeyframesAreAddedMovedAndRemovedWithEventsAndUndo()
    {
        MovementKeyframe first = Key(0, 0f), middle = Key(30, 0.5f), last = Key(60, 1f);
        var added = new List<BotKeyframe> { first, middle, last };
        track.AddKeyframes(added);
        // Registering the add with its keyframes is what lets the last Undo below remove them
        // again.
        StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(new Dictionary<BotAnimationTrack, List<BotKeyframe>> { { track, added } }, new List<KeyframeInsertionNeighbor>()));
        Assert.Equal(added, studio.Events.OfType<UIEvent_AnimationKeyframesAddedToTrack>().Single().keyframes);
        // Handles reach a third of the way to the neighbour (1/3 s), flat at the ends, the middle
        // one along the slope between its neighbours (1 in 2 s). Time then runs evenly along the
        // Bézier: at 0.25 s, 3(1-u)u^2 (0.5 - 1/6) + u^3 0.5.
        Assert.Equal(1f / 6f, middle.OutTangent.Y, 4);
        // Here u = 0.25, so 3·0.75·0.0625·(1/3) = 0.046875 plus 0.015625·0.5 = 0.0078125 gives
        // 0.0546875.
        Assert.Equal(0.0546875f, MovementAt(0.25f), 3);

        // Moving the last key to frame 45 steepens the middle key, as a drag does.
        var edits = new List<ICommandState> { new MovementKeyframeEditedCommandState(last), new MovementKeyframeEditedCommandState(middle) };
        track.MoveKeyframe(last, 45);
        // Rebalancing the moved key also rebalances its neighbour, the middle key.
        last.ReballanceAutoBezier(true);
        edits.ForEach(e => (e as MovementKeyframeEditedCommandState).Recapture());
        StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(edits, "Keyframe Edited"));
        // The slope between the middle key's neighbours is now 1 in 1.5 s, and a third of that is
        // 2/9, up from 1/6.
        Assert.Equal(1f / 1.5f / 3f, middle.OutTangent.Y, 4);
        Assert.Same(last, track.GetKeyframeAfterKeyframe(middle));

        // The wrapper undoes as one step: the last key returns to frame 60 and the middle key's
        // handle returns together with it.
        StudioUndo.Instance.Undo();
        Assert.Equal(60, last.Frame);
        Assert.Same(last, track.GetKeyframeFromFrame(60));
        Assert.Null(track.GetKeyframeFromFrame(45));
        Assert.Equal(1f / 6f, middle.OutTangent.Y, 4);
        Assert.Contains(studio.Events.OfType<UIEvent_AnimationKeyframesChanged>(), e => e.timeChanged && e.keyframes.Contains(last));
        StudioUndo.Instance.Redo();
        Assert.Same(last, track.GetKeyframeFromFrame(45));

        track.RemoveKeyframes(new List<BotKeyframe> { middle });
        StudioUndo.Instance.RegisterCommandState(new KeyframesRemovedCommandState(new Dictionary<BotAnimationTrack, List<BotKeyframe>> { { track, new List<BotKeyframe> { middle } } }, new List<KeyframeInsertionNeighbor>(), false));
        Assert.Same(last, track.GetKeyframeAfterKeyframe(first));
        // The stack holds the add, the edit and the remove: this Undo restores the middle key, and
        // the next two undo the edit and then the add.
        StudioUndo.Instance.Undo();
        Assert.Same(middle, track.GetKeyframeAfterKeyframe(first));
        StudioUndo.Instance.Undo();
        StudioUndo.Instance.Undo();
        Assert.False(track.HasKeyframes());
        // One removal event comes from RemoveKeyframes and one from undoing the add.
        Assert.Equal(2, studio.Events.OfType<UIEvent_AnimationKeyframesRemovedFromTrack>().Count());
    }

    [Fact]
    public void InsertedKeyframeReturnsTheNeighboursItRebalancedForUndo()
    {
        MovementKeyframe first = Key(0, 0f), last = Key(60, 1f);
        track.AddKeyframes(new List<BotKeyframe> { first, last });
        // The first key's handle reaches a third of the 2 s to the key at frame 60.
        Assert.Equal(2f / 3f, first.OutTangent.X, 4);

        BotAnimationTrack.KeyframeInsertResult insert = track.SetKeyframeOrGetAnInsert(new MovementDriverTarget(motor.GetAnimatableDriver(), 0.5f), 30, null).Single();
        Assert.Same(insert.insertedFrame, track.GetKeyframeFromFrame(30));
        // With a key now at 1 s, the handle shrinks to a third of 1 s.
        Assert.Equal(1f / 3f, first.OutTangent.X, 4);
        // Reverting the neighbour's edited state brings its handle back, which is how an undo of
        // the insert restores it.
        insert.prevNeighbor.editedCommandState.Revert();
        Assert.Equal(2f / 3f, first.OutTangent.X, 4);
        // No insert comes back for frame 30, because a key already sits there.
        Assert.Empty(track.SetKeyframeOrGetAnInsert(new MovementDriverTarget(motor.GetAnimatableDriver(), 0.9f), 30, null));

        // The clone keeps the same frames, and every key in it is owned by the clone, not by the
        // original track.
        BotAnimationTrack clone = track.CreateClone(new BotAnimationClip(30, 90));
        Assert.Equal(new[] { 0, 30, 60 }, clone.GetAllKeyframes().Select(k => k.Frame));
        Assert.All(clone.GetAllKeyframes(), k => Assert.Same(clone, k.animationTrack));
    }

    [Fact]
    public void FrameLookupsFindKeysAtBeforeAndAfterATime()
    {
        MovementKeyframe seven = Key(7, 0f), twenty = Key(20, 1f);
        track.AddKeyframes(new List<BotKeyframe> { seven, twenty });
        // 7/30 s divided by 1/30 s gives 6.9999995 frames: the key on frame 7 was missed.
        Assert.Same(seven, track.GetKeyframeFromExactPlaytime(7f / 30f));
        // Frame 7.5 has no key, so the exact lookup gives null.
        Assert.Null(track.GetKeyframeFromExactPlaytime(7.5f / 30f));
        // At frame 10, the key at 7 is the earlier one and the key at 20 is the later one.
        Assert.Same(seven, track.GetKeyframeOrEarlier(10f / 30f));
        Assert.Same(twenty, track.GetKeyframeOrLater(10f / 30f));
        Assert.Null(track.GetKeyframeOrEarlier(5f / 30f));
        Assert.Same(seven, track.GetKeyframeBeforeFrame(20));
        // The search is strictly before, so the key on frame 7 itself is not found.
        Assert.Null(track.GetKeyframeBeforeFrame(7));
        Assert.Same(twenty, track.GetKeyframeAfterFrame(7));

        // Frame 13.5 lies 6.5 of the 13 frames from 7 to 20, which is 0.5.
        BotAnimationTrack.TimeframePosition between = track.GetTimeframePosition(13.5f / 30f, 30);
        Assert.Equal((seven, twenty), (between.botKeyframe1, between.botKeyframe2));
        Assert.Equal(0.5f, between.normalizedPosition, 5);
        // Before the first key, and at 3 s (frame 90) past the last, botKeyframe1 is the nearest
        // key.
        Assert.Same(seven, track.GetTimeframePosition(0f, 30).botKeyframe1);
        Assert.Same(twenty, track.GetTimeframePosition(3f, 30).botKeyframe1);

        // An initialized key given a new frame takes its new slot in the track.
        twenty.Initialize();
        twenty.Frame = 25;
        // Looking up frame 25 finds the key, and frame 20 is left empty.
        Assert.Same(twenty, track.GetKeyframeFromFrame(25));
        Assert.Null(track.GetKeyframeFromFrame(20));
    }

    [Fact]
    public void MarkersAreOnePerFrameWithEvents()
    {
        AnimationMarker marker = track.AddMarker(10);
        // A second marker on a frame that already has one is refused with null.
        Assert.Null(track.AddMarker(10));
        track.AddMarker(5);
        // Sorting puts 5 before 10, which was added first.
        track.SortMarkers();
        Assert.Equal(new[] { 5, 10 }, track.markers.Select(m => m.frame));
        track.DeleteMarkers(new List<AnimationMarker> { marker });
        Assert.Null(track.GetMarkerForFrame(10));
        // The refused add raises no event, so only the two markers that were actually added count.
        Assert.Equal(2, studio.Events.OfType<UIEvent_AnimationMarkersAdded>().Count());
        Assert.Equal(marker, studio.Events.OfType<UIEvent_AnimationMarkersRemoved>().Single().markers.Single());
    }

    public void Dispose()
    {
        studio.Dispose();
    }
}
