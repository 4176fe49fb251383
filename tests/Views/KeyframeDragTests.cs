using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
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
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<ConsolidatedTrackKeyframesView>().FirstOrDefault(r => !(r is ConsolidatedGraphTrackKeyframesView) && r.gameObject.activeInHierarchy)) != null);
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
}
