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
/// Dragging keys on a track row and a tangent handle in the graph view, on a 30 fps clip of 90
/// frames with auto-bezier keys A (0, 0), B (10, 0.5) and C (20, 1).
/// </summary>
[Collection("Engine")]
public class KeyframeDragTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly MovementKeyframe a, b, c;

    public KeyframeDragTests()
    {
        BotAnimationClip clip = new BotAnimationClip(30, 90);
        MovementAnimationTrack track = (MovementAnimationTrack)new Motor("Jaw", 9, 1000, 2000, 1000, 1500).CreateNewTrack(clip);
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

    private static PointerEventData At(Transform origin, float x, float y)
    {
        return new PointerEventData { position = new Vector2(origin.position.x + x, origin.position.y + y) };
    }

    private static (float, float, float, float) Tangents(MovementKeyframe key)
    {
        return (key.InTangent.X, key.InTangent.Y, key.OutTangent.X, key.OutTangent.Y);
    }

    [Fact]
    public void DraggingAKeyOnARowMovesItInOneUndoStepThatAlsoRestoresItsNeighbour()
    {
        ConsolidatedTrackKeyframesView row = null;
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<ConsolidatedTrackKeyframesView>().FirstOrDefault(r => !(r is ConsolidatedGraphTrackKeyframesView) && r.gameObject.activeInHierarchy && r.xSpacing > 0)) != null);
        var before = Tangents(b);
        // Rows are centred on their position, 10 wide a frame: C (frame 20) is at x -250.
        row.clickHandler.HandlePointerDownOnFrame(c, At(row.transform, -250f, 0f));
        row.clickHandler.OnBeginDrag(At(row.transform, -250f, 0f));
        row.clickHandler.OnDrag(At(row.transform, -300f, 0f));
        row.clickHandler.OnEndDrag(At(row.transform, -300f, 0f));
        // C is now at frame 15, and B's handles lie on the steeper slope from A to C (2 a second).
        Assert.Equal(15, c.Frame);
        Assert.Equal(-0.2222f, b.InTangent.Y, 3);

        StudioUndo.Instance.Undo();
        Assert.Equal(20, c.Frame);
        Assert.Equal(before, Tangents(b));
    }

    [Fact]
    public void DraggingAnOutHandleSetsBothTangentsAndUndoRestoresThem()
    {
        ConsolidatedGraphTrackKeyframesView row = null;
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<ConsolidatedGraphTrackKeyframesView>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.xSpacing > 0)) != null);
        GraphTrackHandlesView handles = row.GetComponent<GraphTrackHandlesView>();
        handles.Configure(row);
        handles.UpdateYMinMax(new Vector2(5f, 35f));
        handles.SetHandles(new HashSet<BotKeyframe> { a, b, c });
        var before = Tangents(b);
        Transform area = row.transform.Cast<Transform>().First(t => t.name == "Handles");
        // B sits at (100, 20); its out handle a ninth of a second (33.3) later and 1/6 (5) higher.
        handles.OnPointerDown(At(area, 133f, 25f));
        handles.OnBeginDrag(At(area, 133f, 25f));
        handles.OnDrag(At(area, 133.333f, 35f));
        handles.OnEndDrag(At(area, 133.333f, 35f));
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
        ConsolidatedTrackKeyframesView row = null;
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<ConsolidatedTrackKeyframesView>().FirstOrDefault(r => !(r is ConsolidatedGraphTrackKeyframesView) && r.gameObject.activeInHierarchy && r.xSpacing > 0)) != null);
        row.clickHandler.HandlePointerDownOnFrame(c, At(row.transform, -250f, 0f));
        StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(d);
        row.clickHandler.OnBeginDrag(At(row.transform, -250f, 0f));
        // 10 frames left C covers B, which goes; past the clip's start the drag stops at frame 0.
        row.clickHandler.OnDrag(At(row.transform, -353f, 0f));
        Assert.DoesNotContain(b, c.animationTrack.GetAllKeyframes());
        row.clickHandler.OnDrag(At(row.transform, -900f, 0f));
        Assert.Equal((0, 0), (c.Frame, d.Frame));
        row.clickHandler.OnDrag(At(row.transform, -302f, 0f));
        Assert.Contains(b, c.animationTrack.GetAllKeyframes());
        row.clickHandler.OnEndDrag(At(row.transform, -302f, 0f));
        Assert.Equal((15, 15), (c.Frame, d.Frame));

        StudioUndo.Instance.Undo();
        Assert.Equal((20, 20), (c.Frame, d.Frame));
    }

    [Fact]
    public void InTheGraphADragChangesValueAndEachLockHoldsOneAxis()
    {
        ConsolidatedGraphTrackKeyframesView row = null;
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<ConsolidatedGraphTrackKeyframesView>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.xSpacing > 0)) != null);
        EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredGraph());
        // B (frame 10, 0.5) is at x -350 and the row's middle; 6 higher is 0.2 more.
        KeyframeDragHandler.Instance.LockY = true;
        row.clickHandler.HandlePointerDownOnFrame(b, At(row.transform, -350f, 0f));
        row.clickHandler.OnBeginDrag(At(row.transform, -350f, 0f));
        row.clickHandler.OnDrag(At(row.transform, -300f, 6f));
        row.clickHandler.OnEndDrag(At(row.transform, -300f, 6f));
        Assert.Equal((10, 0.7f), (b.Frame, (float)Math.Round(b.Movement, 3)));

        KeyframeDragHandler.Instance.LockX = true;
        row.clickHandler.HandlePointerDownOnFrame(b, At(row.transform, -350f, 6f));
        row.clickHandler.OnBeginDrag(At(row.transform, -350f, 6f));
        row.clickHandler.OnDrag(At(row.transform, -300f, -6f));
        row.clickHandler.OnEndDrag(At(row.transform, -300f, -6f));
        KeyframeDragHandler.Instance.LockX = false;
        Assert.Equal((15, 0.7f), (b.Frame, (float)Math.Round(b.Movement, 3)));
    }

    [Fact]
    public void AnInHandleStopsAtItsKeyAndAMissGoesOnToBoxSelection()
    {
        ConsolidatedGraphTrackKeyframesView row = null;
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<ConsolidatedGraphTrackKeyframesView>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.xSpacing > 0)) != null);
        GraphTrackHandlesView handles = row.GetComponent<GraphTrackHandlesView>();
        handles.Configure(row);
        handles.UpdateYMinMax(new Vector2(5f, 35f));
        handles.SetHandles(new HashSet<BotKeyframe> { b });
        Transform area = row.transform.Cast<Transform>().First(t => t.name == "Handles");
        // B's in handle is at (66.7, 15); dragged to the right of B it stays at B's time.
        handles.OnPointerDown(At(area, 67f, 15f));
        handles.OnBeginDrag(At(area, 67f, 15f));
        handles.OnDrag(At(area, 150f, 15f));
        handles.OnEndDrag(At(area, 150f, 15f));
        Assert.Equal(0f, b.InTangent.X);
        Assert.Equal(-1f / 6f, b.InTangent.Y, 3);

        // A box over the row from frame 5 to 25, all heights, misses the handles and takes in B and C, not A.
        handles.OnPointerDown(At(row.transform, -400f, -18f));
        handles.OnBeginDrag(At(row.transform, -400f, -18f));
        handles.OnDrag(At(row.transform, -200f, 18f));
        handles.OnEndDrag(At(row.transform, -200f, 18f));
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
        // The key is at frame 30 (x -150); its bar, pressed and dragged 100 right, moves it 10 frames.
        bar.OnPointerDown(At(row, -120f, 0f));
        bar.OnBeginDrag(At(row, -120f, 0f));
        bar.OnDrag(At(row, -20f, 0f));
        bar.OnEndDrag(At(row, -20f, 0f));
        Assert.Equal(40, key.Frame);
    }
}
