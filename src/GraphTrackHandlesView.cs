/*
 * Keeps one GraphHandleView per keyframe of a graph track, draws the tangent handles and the lines
 * joining them to their keyframes, and lets the pointer drag a handle to edit that keyframe's in
 * or out tangent. SetHandles brings the dictionary in line with a keyframe set, and
 * UpdateAllHandles pushes handle positions to the cell view and segment endpoints to the line
 * renderer. Pointer down hit-tests every handle. A hit starts a tangent drag that rewrites the
 * tangent on each drag step and registers an undo state at drag end. A miss forwards the events to
 * nextPassDownInteractionHandler. Configure must run before any update or pointer event, since
 * they read graphTrackView.
 */
using BotTangoSerial;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GraphTrackHandlesView : MonoBehaviour, IPassDownInteractionHandler
{
    [SerializeField] private TimeStampView timeStampView;
    [SerializeField] private RectTransform selectionContainer;
    [SerializeField] private RectTransform dragContainer;
    [SerializeField] private ConsolidatedTrackHandleCellsView handlesCellView;
    [SerializeField] private OptimizedLineListRenderer lineListRenderer;
    [SerializeField] private float handleSize;
    [SerializeField] private float handleSizeVisual;
    [SerializeField] private Transform handleParent;
    [SerializeField] private Transform handleLineParent;

    /// <summary>
    /// Gets every pointer event that does not start or continue a handle drag; may be null, in
    /// which case those events are dropped.
    /// </summary>
    public IPassDownInteractionHandler nextPassDownInteractionHandler;

    /// <summary>
    /// Entries are added and removed only through SetHandles, so the keys mirror the last keyframe
    /// set passed in.
    /// </summary>
    private Dictionary<BotKeyframe, GraphHandleView> handleViews = new Dictionary<BotKeyframe, GraphHandleView>();

    /// <summary>
    /// Set on a pointer down that misses every handle when the next handler is a UIBoxSelection, so
    /// pointer up still reaches it; a drag beginning or ending clears it.
    /// </summary>
    private bool passViewportClickOnUp = false;
    /// <summary>
    /// True only after a drag begins on a hit handle; OnPointerUp then keeps that pointer up from
    /// the next handler.
    /// </summary>
    private bool dragDidInit = false;

    private ConsolidatedGraphTrackKeyframesView graphTrackView;

    /// <summary>
    /// Non-null from a handle hit on pointer down until drag end; while set, the drag callbacks
    /// edit this keyframe instead of forwarding.
    /// </summary>
    private BotKeyframe handleDraggedKeyframe;
    private bool handleDraggedInTangent;
    /// <summary>
    /// Snapshot taken on pointer down, before any tangent edit, and completed and registered for
    /// undo on drag end.
    /// </summary>
    private MovementKeyframeEditedCommandState handleDragCommandState;

    /// <summary>
    /// Destroys the cell view and line renderer explicitly, since Configure moved them under
    /// handleParent and handleLineParent.
    /// </summary>
    public void Dispose()
    {
        Destroy(handlesCellView.gameObject);
        Destroy(lineListRenderer.gameObject);
    }

    public void Configure(ConsolidatedGraphTrackKeyframesView graphTrackView)
    {
        this.graphTrackView = graphTrackView;
        // Reparenting happens before each child's Configure, so they configure in their final
        // place.
        handlesCellView.transform.SetParent(handleParent);
        lineListRenderer.transform.SetParent(handleLineParent);
        handlesCellView.Configure();
        lineListRenderer.Configure();
    }

    /// <summary>
    /// x is the local y for movement 0 and y is the local y for movement 1, as used by Mathf.Lerp
    /// below and inverted in OnDrag.
    /// </summary>
    [HideInInspector]
    public Vector2 yMinMax = Vector2.zero;
    public void UpdateYMinMax(Vector2 yMinMax)
    {
        this.yMinMax = yMinMax;
    }

    /// <summary>
    /// Both difference sets are built before the dictionary changes, since removing entries while
    /// iterating it would throw. Example: views exist for {A, B} and the input is {B, C}: A is
    /// removed, C is added, B keeps its view.
    /// </summary>
    public void SetHandles(HashSet<BotKeyframe> keyframes)
    {
        HashSet<BotKeyframe> keysToAdd = new HashSet<BotKeyframe>();
        HashSet<BotKeyframe> keysToRemove = new HashSet<BotKeyframe>();
        foreach (BotKeyframe keyframe in keyframes)
        {
            if (!handleViews.ContainsKey(keyframe))
            {
                keysToAdd.Add(keyframe);
            }
        }
        foreach (var kvp in handleViews)
        {
            if (!keyframes.Contains(kvp.Key))
            {
                keysToRemove.Add(kvp.Key);
            }
        }
        RemoveHandles(keysToRemove);
        AddHandles(keysToAdd);
    }
    public void UpdateIndex(int index)
    {
        //no op
    }

    /// <summary>
    /// Only drops dictionary entries; nothing is destroyed here.
    /// </summary>
    private void RemoveHandles(HashSet<BotKeyframe> keyframes)
    {
        foreach (BotKeyframe keyframe in keyframes)
        {
            handleViews.Remove(keyframe);
        }
    }

    private void AddHandles(HashSet<BotKeyframe> keyframes)
    {
        foreach (BotKeyframe keyframe in keyframes)
        {
            GraphHandleView view = new GraphHandleView(keyframe as MovementKeyframe, this, timeStampView);
            // Dictionary.Add throws on a duplicate key, which SetHandles prevents by passing only
            // keys not yet present.
            handleViews.Add(keyframe, view);
        }
    }

    /// <summary>
    /// Rebuilds both draw lists from scratch on each call; the first and last keyframe flags go to
    /// each view, whose in or out position may come back null and is then skipped.
    /// </summary>
    public void UpdateAllHandles()
    {
        BotKeyframe firstKeyframe = graphTrackView.track.GetFirstKeyframe();
        BotKeyframe lastKeyframe = graphTrackView.track.GetLastKeyframe();

        List<Vector2> handlePositions = new List<Vector2>();
        List<Vector2> linePositions = new List<Vector2>();
        foreach (var kvp in handleViews)
        {
            (Vector2? inPos, Vector2? outPos) = kvp.Value.GetHandlePositions(kvp.Key == firstKeyframe, kvp.Key == lastKeyframe);
            // Same mapping as GetKeyframePosition. Example: frame 10, xSpacing 4, yMinMax (0,
            // 100), movement 0.25 gives (40, 25).
            Vector2 keyframePos = new Vector2(kvp.Key.Frame * graphTrackView.xSpacing, Mathf.Lerp(yMinMax.x, yMinMax.y, (kvp.Key as MovementKeyframe).Movement));
            if (inPos != null)
            {
                handlePositions.Add((Vector2)inPos);
                // Line points go in pairs, handle then keyframe here and keyframe then handle
                // below, because OptimizedLineListRenderer draws each pair as one separate
                // segment.
                linePositions.Add((Vector2)inPos);
                linePositions.Add(keyframePos);
            }
            if (outPos != null)
            {
                handlePositions.Add((Vector2)outPos);
                linePositions.Add(keyframePos);
                linePositions.Add((Vector2)outPos);
            }
        }


        // handleSizeVisual sets the drawn size only; hit testing in OnPointerDown uses handleSize.
        handlesCellView.SetData(handlePositions, handleSizeVisual);
        lineListRenderer.SetData(linePositions);
    }


    public void OnPointerDown(PointerEventData eventData)
    {
        // Drag state is reset first so a press that hits nothing cannot reuse the keyframe from an
        // earlier drag.
        passViewportClickOnUp = false;
        dragDidInit = false;
        handleDraggedKeyframe = null;

        Vector2 localPosition = Vector2.zero;
        // The null camera is the one Unity expects for a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(selectionContainer, eventData.position, null, out localPosition);

        // Each handle's hit area is a square of side handleSize centred on it. Example: handleSize
        // 10 and a handle at (50, 20) accept x in 45 to 55 and y in 15 to 25.
        float halfSize = handleSize / 2f;
        BotKeyframe firstKeyframe = graphTrackView.track.GetFirstKeyframe();
        BotKeyframe lastKeyframe = graphTrackView.track.GetLastKeyframe();

        // The first hit in dictionary order wins, and a keyframe's in handle is tested before its
        // out handle; each break leaves the whole loop.
        foreach (var kvp in handleViews)
        {
            (Vector2? inPos, Vector2? outPos) = kvp.Value.GetHandlePositions(kvp.Key == firstKeyframe, kvp.Key == lastKeyframe);
            if(inPos != null)
            {
                Vector2 position = (Vector2)inPos;
                if (localPosition.x >= position.x - halfSize && localPosition.x <= position.x + halfSize &&
                    localPosition.y >= position.y - halfSize && localPosition.y <= position.y + halfSize)
                {
                    handleDraggedKeyframe = kvp.Key;
                    handleDraggedInTangent = true;
                    break;
                }
            }
            if(outPos != null)
            {
                Vector2 position = (Vector2)outPos;
                if (localPosition.x >= position.x - halfSize && localPosition.x <= position.x + halfSize &&
                    localPosition.y >= position.y - halfSize && localPosition.y <= position.y + halfSize)
                {
                    handleDraggedKeyframe = kvp.Key;
                    handleDraggedInTangent = false;
                    break;
                }
            }
        }

        if (handleDraggedKeyframe != null)
        {
            // Captured before any drag edit, so undo returns the keyframe to its tangents as they
            // were at press time.
            handleDragCommandState = new MovementKeyframeEditedCommandState(handleDraggedKeyframe as MovementKeyframe);
        }
        else
        {
            if (nextPassDownInteractionHandler is UIBoxSelection)
            {
                // Marks that the box selection should get pointer up even if it ran a drag in
                // between.
                passViewportClickOnUp = true;
            }
            nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.PointerDown, eventData);
        }
    }

    /// <summary>
    /// Pointer up is forwarded unless a handle drag began since the last pointer down.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (nextPassDownInteractionHandler != null)
        {
            if (nextPassDownInteractionHandler is UIBoxSelection && passViewportClickOnUp)
            {
                nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.PointerUp, eventData);
            }
            else
            {
                if (dragDidInit == false)
                {
                    nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.PointerUp, eventData);
                }
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Any drag cancels the pending box-selection pointer up set on pointer down.
        passViewportClickOnUp = false;

        if (handleDraggedKeyframe != null)
        {
            dragDidInit = true;
        }
        else
        {
            nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.BeginDrag, eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (handleDraggedKeyframe != null)
        {
            Vector2 localPosition = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out localPosition);

            // The pointer is turned into a playtime through timeStampView and into a movement
            // value by inverting the Lerp. Example: yMinMax (0, 200) and local y 50 give 50 / 200
            // = 0.25.
            float playtime = timeStampView.GetPlaytimeFromRectTransformPosition(localPosition.x);
            float yNorm = 1 / (yMinMax.y - yMinMax.x);
            float yWorldPos = (localPosition.y - yMinMax.x) * yNorm;

            // Tangents are stored relative to the keyframe: a time offset in seconds from Frame /
            // FPS and a movement offset. Example: frame 30 at 30 FPS is 1 s, so a pointer at 1.4 s
            // gives X = 0.4.
            float playtimeRelative = playtime - ((float)handleDraggedKeyframe.Frame / handleDraggedKeyframe.animationTrack.parentClip.FPS);
            float relativePositionInWorldSpace = yWorldPos - (handleDraggedKeyframe as MovementKeyframe).Movement;

            if (handleDraggedInTangent)
            {
                // The in tangent is clamped to zero or less, so its handle cannot move to the
                // right of its keyframe.
                if (playtimeRelative > 0)
                {
                    playtimeRelative = 0;
                }
                (handleDraggedKeyframe as MovementKeyframe).InTangent = new Point(playtimeRelative, relativePositionInWorldSpace);
                (handleDraggedKeyframe as MovementKeyframe).UpdateTangents(true);
            }
            else
            {
                // The out tangent is clamped to zero or more, so its handle cannot move to the
                // left of its keyframe.
                if (playtimeRelative < 0)
                {
                    playtimeRelative = 0;
                }
                (handleDraggedKeyframe as MovementKeyframe).OutTangent = new Point(playtimeRelative, relativePositionInWorldSpace);
                (handleDraggedKeyframe as MovementKeyframe).UpdateTangents(false);
            }

            // Sent on every drag step, so listeners and the playback jog show the edited curve
            // while dragging, not only at release.
            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(handleDraggedKeyframe, false));
            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(true);
        }
        else
        {
            nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.Drag, eventData);
        }

    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (handleDraggedKeyframe != null)
        {
            // Recapture records the state after the edits, so the registered command holds both
            // ends of the drag.
            handleDragCommandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(handleDragCommandState);
            // Clearing these ends the drag, so the next drag events go to the next handler unless
            // a new press hits a handle.
            handleDragCommandState = null;
            handleDraggedKeyframe = null;
            handleDraggedInTangent = false;
        }
        else
        {
            if (nextPassDownInteractionHandler != null)
            {
                nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.EndDrag, eventData);
                passViewportClickOnUp = false;
            }
        }
    }

    public Vector2 GetKeyframePosition(MovementKeyframe keyframe)
    {
        // Inverse of the y mapping in OnDrag: movement 0 maps to yMinMax.x and movement 1 maps to
        // yMinMax.y.
        return new Vector2(graphTrackView.xSpacing * keyframe.Frame, Mathf.Lerp(yMinMax.x, yMinMax.y, keyframe.Movement));
    }

    public List<GraphHandleView> GetAllCurrentHandleView()
    {
        // Returns a new list, so changes to it do not touch the dictionary.
        return handleViews.Values.ToList();
    }

    /// <summary>
    /// Lets this component sit inside a pass-down chain itself: the five pointer types go through
    /// the same handlers as direct Unity events, and any other type is forwarded unchanged.
    /// </summary>
    public void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData)
    {
        switch (triggerType)
        {
            case EventTriggerType.BeginDrag:
                OnBeginDrag(eventData);
                break;
            case EventTriggerType.Drag:
                OnDrag(eventData);
                break;
            case EventTriggerType.EndDrag:
                OnEndDrag(eventData);
                break;
            
            case EventTriggerType.PointerDown:
                OnPointerDown(eventData);
                break;
            case EventTriggerType.PointerUp:
                OnPointerUp(eventData);
                break;
            default:
                nextPassDownInteractionHandler?.HandleInteraction(triggerType, eventData);
                break;

        }
    }

}
