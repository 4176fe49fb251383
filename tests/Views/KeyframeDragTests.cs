using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Dragging keys on a track row and a tangent handle in the graph view with the pointer, on a 30 fps
/// clip of 90 frames with auto-bezier keys A (0, 0), B (10, 0.5) and C (20, 1). Rows are 900 wide
/// around their position, 10 a frame; in a graph row a key is 15 below its middle at 0 and 15 above
/// at 1.
/// </summary>
[Collection("Engine")]
public class KeyframeDragTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    private readonly MovementKeyframe a, b, c;

    public KeyframeDragTests()
    {
        BotAnimationClip clip = new BotAnimationClip(30, 90);
        PartDepot.Instance.parts.Add(motor);
        MovementAnimationTrack track = (MovementAnimationTrack)motor.CreateNewTrack(clip);
        clip.AddTrack(track);
        a = new MovementKeyframe(track, 0, 0f, true);
        b = new MovementKeyframe(track, 10, 0.5f, true);
        c = new MovementKeyframe(track, 20, 1f, true);
        track.AddKeyframes(new List<BotKeyframe> { a, b, c });
        AnimationManager.Instance.SelectAnimationClip(clip);
    }

    public void Dispose()
    {
        studio.Dispose();
    }

    /// <summary>
    /// The point of a frame in a row, y above its middle.
    /// </summary>
    private static Vector2 On(Component row, float frame, float y = 0f)
    {
        return new Vector2(row.transform.position.x - 450f + 10f * frame, row.transform.position.y + y);
    }

    /// <summary>
    /// Presses the pointer at the first point, moves it through the others and releases it at the last.
    /// </summary>
    private static void Drag(params Vector2[] points)
    {
        EventSystem.Press(points[0]);
        foreach (Vector2 point in points.Skip(1))
        {
            EventSystem.MoveTo(point);
        }
        EventSystem.Release(points[^1]);
    }

    private static T Row<T>() where T : ConsolidatedTrackKeyframesView
    {
        T row = null;
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(r => r.GetType() == typeof(T) && r.gameObject.activeInHierarchy && r.xSpacing > 0)) != null);
        return row;
    }

    private static (float, float, float, float) Tangents(MovementKeyframe key)
    {
        return (key.InTangent.X, key.InTangent.Y, key.OutTangent.X, key.OutTangent.Y);
    }

    [Fact]
    public void PressingAKeySelectsItDraggingMovesItAndJogsInOneUndoStepAndAPressBesideKeysDrawsABox()
    {
        ConsolidatedTrackKeyframesView row = Row<ConsolidatedTrackKeyframesView>();
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(0.5f, false));
        var before = Tangents(b);
        // C (frame 20), pressed 4 right of its middle, is dragged 5 frames left.
        Drag(On(row, 20.4f), On(row, 18f), On(row, 15.4f));
        Assert.Equal(new ISelectable[] { c }, StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection);
        // C is now at frame 15, and B's handles lie on the steeper slope from A to C (2 a second),
        // its out handle a third of the way to C.
        Assert.Equal(15, c.Frame);
        Assert.Equal((-0.2222f, 0.0556f), ((float)Math.Round(b.InTangent.Y, 4), (float)Math.Round(b.OutTangent.X, 4)));
        // The jaw jogs to where the clip now is at the playtime, 0.5 s: C.
        RunningStudio.Until(() => Math.Abs(((MovementDriverTarget)motor.GetAnimatableDriver().GetCurrentTarget()).targetMovement - 1f) < 0.001f);

        StudioUndo.Instance.Undo();
        Assert.Equal(20, c.Frame);
        Assert.Equal(before, Tangents(b));

        // A press between keys draws a box: over their squares (drawn from the row's bottom, 20
        // below its middle) from frame 5 to 25 it takes in B and C.
        EngineLoop.Step(0.02f);
        Drag(On(row, 5f, -18f), On(row, 25f, -3f));
        Assert.Equal(new ISelectable[] { b, c }, StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection);
    }

    [Fact]
    public void ASelectedKeyShowsItsHandlesWhereTheyAreHitAndDraggingOneSetsBothTangentsInOneUndoStep()
    {
        RunningStudio.ShowGraph();
        ConsolidatedGraphTrackKeyframesView row = Row<ConsolidatedGraphTrackKeyframesView>();
        var before = Tangents(b);
        // B (frame 10, 0.5) is at the row's middle; pressed, it shows its in and out handles.
        Drag(On(row, 10f));
        ConsolidatedTrackHandleCellsView cells = null;
        RunningStudio.Until(() => (cells = UnityEngine.Object.FindObjectsOfType<ConsolidatedTrackHandleCellsView>().FirstOrDefault(v => v.mesh.currentVertCount == 8)) != null);
        // Its out handle, a ninth of a second (3.33 frames) later and 1/6 (5) higher, is drawn there.
        List<UIVertex> quads = new List<UIVertex>();
        cells.mesh.GetUIVertexStream(quads);
        Vector2 drawn = (Vector2)cells.transform.position + (Vector2)(quads[6].position + quads[8].position) / 2f;
        Assert.Equal(On(row, 10f + 10f / 3f, 5f), drawn);

        Drag(On(row, 13.3f, 5f), On(row, 13.3333f, 15f));
        // The out handle now rises 0.5; the in handle keeps its length on the same slope.
        Assert.Equal(MovementKeyframe.MovementHandleType.Bezier, b.HandleType);
        Assert.Equal(0.5f, b.OutTangent.Y, 3);
        Assert.Equal(-0.5f, b.InTangent.Y, 3);

        StudioUndo.Instance.Undo();
        Assert.Equal(MovementKeyframe.MovementHandleType.AutoBezier, b.HandleType);
        Assert.Equal(before, Tangents(b));
    }

    [Fact]
    public void DraggingKeysOnTwoTracksHidesACoveredKeyUntilTheyLeaveItInOneUndoStep()
    {
        MovementAnimationTrack neck = (MovementAnimationTrack)new Motor("Neck", 10, 1000, 2000, 1000, 1500).CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
        AnimationManager.Instance.selectedAnimationClip.AddTrack(neck);
        MovementKeyframe d = new MovementKeyframe(neck, 20, 1f, true);
        neck.AddKeyframes(new List<BotKeyframe> { d });
        ConsolidatedTrackKeyframesView row = Row<ConsolidatedTrackKeyframesView>();
        Drag(On(row, 20f));
        StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(d);
        // A press on C, now one of two selected keys, drags both.
        EventSystem.Press(On(row, 20f));
        // 10 frames left C covers B, which goes; past the clip's start the drag stops at frame 0.
        EventSystem.MoveTo(On(row, 9.7f));
        Assert.DoesNotContain(b, c.animationTrack.GetAllKeyframes());
        EventSystem.MoveTo(On(row, -45f));
        Assert.Equal((0, 0), (c.Frame, d.Frame));
        EventSystem.MoveTo(On(row, 14.8f));
        Assert.Contains(b, c.animationTrack.GetAllKeyframes());
        EventSystem.Release(On(row, 14.8f));
        Assert.Equal((15, 15), (c.Frame, d.Frame));

        StudioUndo.Instance.Undo();
        Assert.Equal((20, 20), (c.Frame, d.Frame));

        // Dropped on B, C takes its frame; undo brings B back.
        EngineLoop.Step(0.02f);
        Drag(On(row, 20f), On(row, 10f));
        Assert.DoesNotContain(b, c.animationTrack.GetAllKeyframes());
        StudioUndo.Instance.Undo();
        Assert.Equal((10, 0.5f, 20), (c.animationTrack.GetAllKeyframes().Single(k => k == b).Frame, b.Movement, c.Frame));
    }

    [Fact]
    public void InTheGraphADragChangesValueAndEachLockHoldsOneAxis()
    {
        RunningStudio.ShowGraph();
        ConsolidatedGraphTrackKeyframesView row = Row<ConsolidatedGraphTrackKeyframesView>();
        // Pressed 4 above B, 6 higher is 0.2 more.
        KeyframeDragHandler.Instance.LockY = true;
        Drag(On(row, 10f, 4f), On(row, 15f, 10f));
        Assert.Equal((10, 0.7f), (b.Frame, (float)Math.Round(b.Movement, 3)));

        KeyframeDragHandler.Instance.LockX = true;
        Drag(On(row, 10f, 6f), On(row, 15f, -6f));
        KeyframeDragHandler.Instance.LockX = false;
        Assert.Equal((15, 0.7f), (b.Frame, (float)Math.Round(b.Movement, 3)));

        // C lowered to 0.8 rebalances B; one undo brings both back.
        var before = Tangents(b);
        Drag(On(row, 20f, 15f), On(row, 20f, 9f));
        StudioUndo.Instance.Undo();
        Assert.Equal((1f, before), (c.Movement, Tangents(b)));

        // Shown again, the track area hides the graph view, and a drag there leaves values alone.
        UnityEngine.Object.FindObjectOfType<TimeStampView>().GetComponentInChildren<AnimationKeyframesView>().gameObject.SetActive(true);
        Assert.False(row.gameObject.activeInHierarchy);
        EngineLoop.Step(0.02f);
        Drag(On(Row<ConsolidatedTrackKeyframesView>(), 15f), On(Row<ConsolidatedTrackKeyframesView>(), 20f, 6f));
        Assert.Equal((20, 0.7f), (b.Frame, (float)Math.Round(b.Movement, 3)));
    }

    [Fact]
    public void AnInHandleStopsAtItsKeyAndAMissGoesOnToBoxSelection()
    {
        RunningStudio.ShowGraph();
        ConsolidatedGraphTrackKeyframesView row = Row<ConsolidatedGraphTrackKeyframesView>();
        Drag(On(row, 10f));
        RunningStudio.Until(() => UnityEngine.Object.FindObjectsOfType<ConsolidatedTrackHandleCellsView>().Any(v => v.mesh.currentVertCount == 8));
        // B's in handle is 3.33 frames before it and 5 lower; dragged to the right of B it stays at B's time.
        Drag(On(row, 6.7f, -5f), On(row, 15f, -5f));
        Assert.Equal(0f, b.InTangent.X);
        Assert.Equal(-1f / 6f, b.InTangent.Y, 3);

        // A box over the row from frame 5 to 25, all heights, misses the handles and takes in B and C, not A.
        Drag(On(row, 5f, -18f), On(row, 25f, 18f));
        Assert.Equal(new ISelectable[] { b, c }, StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection);
    }

    [Fact]
    public void DraggingAMediaBarDragsItsKey()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "voice.wav");
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write("RIFF"u8); writer.Write(36 + 1600); writer.Write("WAVEfmt "u8); writer.Write(16);
            writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
            writer.Write("data"u8); writer.Write(1600); writer.Write(new byte[1600]);
        }
        AudioSource source = new GameObject("voice").AddComponent<AudioSource>();
        source.clip = AudioClip.FromWavFile(path);
        MediaAnimationTrack media = (MediaAnimationTrack)new BotAudioEffector(source, new MediaPath(path)).CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
        AnimationManager.Instance.selectedAnimationClip.AddTrack(media);
        MediaKeyframe key = new MediaKeyframe(media, 30, 1f);
        media.AddKeyframes(new List<BotKeyframe> { key });
        MediaKeyframeAccessoryObject bar = null;
        RunningStudio.Until(() => (bar = UnityEngine.Object.FindObjectOfType<MediaKeyframeAccessoryObject>()) != null);
        Transform row = bar.transform.parent.parent;
        // The key is at frame 30; its bar, pressed 3 frames on and dragged 10 frames right, moves it 10 frames.
        Drag(On(row, 33f), On(row, 43f));
        Assert.Equal(40, key.Frame);
        StudioUndo.Instance.Undo();
        Assert.Equal(30, key.Frame);
    }
}
