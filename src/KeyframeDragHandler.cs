/*
 * Moves the selected keyframes in time while the user drags, and in the graph view also in value,
 * then turns the whole drag into one undo step. HandleDragStart must run first: it indexes the
 * dragged and the other keyframes by their frame at drag start, takes before-states for undo and
 * works out how far the drag may go. Each HandleDrag shifts the keyframes by the change since the
 * previous call. It also takes off the track any keyframe a dragged one lands on, puts back any it
 * has left, and rebalances auto-bezier handles. HandleDragEnd records after-states, registers the
 * single undo step and clears the per-track flag set at the start.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Listens for the animation view switching between graph and dope sheet, because only the graph
/// view lets a drag change keyframe values.
/// </summary>
public class KeyframeDragHandler : MonoBehaviour, IEventResponder
{
    private static KeyframeDragHandler _instance;
    /// <summary>
    /// Looks the handler up in the scene on first use and caches it; a destroyed instance compares
    /// equal to null in Unity, so the lookup runs again once it is gone.
    /// </summary>
    public static KeyframeDragHandler Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<KeyframeDragHandler>();
            return _instance;
        }
    }

    [SerializeField] private TimeStampView timeStampView;
    [SerializeField] private AnimationKeyframesView_Graph graphView;

    //the keyframes being dragged
    private HashSet<BotKeyframe>[] draggedKeyframes;
    //all the keyframes on the tracks which aren't currently selected
    private HashSet<BotKeyframe>[] unselectedKeyframes;
    //all backup keyframes which were obscured by keyframes being dragged
    private HashSet<BotKeyframe> obscuredKeyframes;
    //which tracks are the dragged keyframes on
    private Dictionary<BotAnimationTrack, HashSet<BotKeyframe>> tracksToDraggedFrames;
    /// <summary>
    /// Frame under the pointer at the last applied time step; each drag step moves keyframes by the
    /// difference from this frame, not from the start frame.
    /// </summary>
    private int lastDraggedFrame;
    /// <summary>
    /// Graph value at the last applied value step, used the same way to get value deltas.
    /// </summary>
    private float lastDraggedMovement;
    /// <summary>
    /// Set by HandleEvent; only while it is true does a drag change keyframe values.
    /// </summary>
    private bool inGraph;

    private bool lockX;
    private bool lockY;

    /// <summary>
    /// Frame the drag began at; the offset used to find covered keyframes is measured from it.
    /// </summary>
    private int dragStartFrame;
    /// <summary>
    /// Bounds for the pointer frame that keep every dragged keyframe between 0 and the clip's
    /// duration; both are set in HandleDragStart.
    /// </summary>
    private int minimumTargetFrame;
    private int maximumTargetFrame;

    /// <summary>
    /// Setting either lock to true clears the other, so at most one is on. With LockX on, a drag
    /// changes only time; with LockY on, it changes only values.
    /// </summary>
    public bool LockX
    {
        get
        {
            return lockX;
        }
        set
        {
            if(value && LockY)
            {
                LockY = false;
            }
            lockX = value;
        }
    }
    public bool LockY
    {
        get
        {
            return lockY;
        }
        set
        {
            if(value && LockX)
            {
                LockX = false;
            }
            lockY = value;
        }
    }


    #region Keyframe Clone Command State
    /// <summary>
    /// Keyframes taken off their tracks because a dragged keyframe landed on them. Keyframes put
    /// back later in the same drag are taken out again, so at drag end it holds only those still
    /// removed.
    /// </summary>
    private KeyframesRemovedCommandState finalObscuredKeyframesCommand;
    /// <summary>
    /// Movement keyframes that already have a before-state, so each gets exactly one, taken before
    /// its first change.
    /// </summary>
    private HashSet<BotKeyframe> movementKeyframesWithCommandStates;
    /// <summary>
    /// Before-states of the dragged movement keyframes and of any neighbours that the drag
    /// rebalances.
    /// </summary>
    private HashSet<MovementKeyframeEditedCommandState> finalEditedMovementKeyframeCommands;
    private HashSet<MediaKeyframeEditedCommandState> finalEditedMediaKeyframeCommands;
    private HashSet<OnOffKeyframeEditedCommandState> finalEditedOnOffKeyframeCommands;
    private HashSet<TriggerKeyframeEditedCommandState> finalEditedTriggerKeyframeCommands;

    #endregion


    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    /// <summary>
    /// Unregisters only if the events manager still exists.
    /// </summary>
    private void OnDisable()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            inGraph = true;
            return;
        }
        if (baseEvent is UIEvent_AnimationViewEnteredDope)
        {
            inGraph = false;
            return;
        }
    }

    /// <summary>
    /// Resets all per-drag state, so it must be called before HandleDrag. startFrame is the frame
    /// the pointer began at and dragMovementOrigin is the graph value there. Keyframes on tracks
    /// the clip reports as invalid are left out of the drag altogether.
    /// </summary>
    public void HandleDragStart(Vector2 mousePositionInContainer, bool useMousePosForTime, int startFrame, float dragMovementOrigin)
    {
        obscuredKeyframes = new HashSet<BotKeyframe>();
        dragStartFrame = startFrame;

        // Starts empty and fills as the drag covers keyframes.
        finalObscuredKeyframesCommand = new KeyframesRemovedCommandState(
            new Dictionary<BotAnimationTrack, List<BotKeyframe>>(),
            new List<KeyframeInsertionNeighbor>(),
            true);
        movementKeyframesWithCommandStates = new HashSet<BotKeyframe>();
        finalEditedMovementKeyframeCommands = new HashSet<MovementKeyframeEditedCommandState>();
        finalEditedMediaKeyframeCommands = new HashSet<MediaKeyframeEditedCommandState>();
        finalEditedOnOffKeyframeCommands = new HashSet<OnOffKeyframeEditedCommandState>();
        finalEditedTriggerKeyframeCommands = new HashSet<TriggerKeyframeEditedCommandState>();

        var invalidTracks = AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();

        // Indexed by each keyframe's frame at drag start, so a clip of 100 frames needs 101 slots
        // for frames 0 to 100. The index is not updated as the keyframes move, and later steps
        // rely on that.
        draggedKeyframes = new HashSet<BotKeyframe>[AnimationManager.Instance.selectedAnimationClip.durationInFrames + 1];
        tracksToDraggedFrames = new Dictionary<BotAnimationTrack, HashSet<BotKeyframe>>();
        // Groups the selection both by start frame and by track. Only the tracks found here have
        // their other keyframes tracked and their change events sent.
        foreach (ISelectable selectable in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
        {
            var botKeyframe = selectable as BotKeyframe;
            if (!invalidTracks.Contains(botKeyframe.animationTrack))
            {
                if (draggedKeyframes[botKeyframe.Frame] == null)
                    draggedKeyframes[botKeyframe.Frame] = new HashSet<BotKeyframe>();
                draggedKeyframes[botKeyframe.Frame].Add(botKeyframe); // add as an array to the [KeyframeNumber]
                
                //add as a dictionary [TheTrackThisKeyframeIsOn] to [List of Keyframes]
                if (!tracksToDraggedFrames.ContainsKey(botKeyframe.animationTrack))
                    tracksToDraggedFrames.Add(botKeyframe.animationTrack, new HashSet<BotKeyframe>()); // add an empty list for this track if it's new
                tracksToDraggedFrames[botKeyframe.animationTrack].Add(botKeyframe);
            }
        }

        //all the keyframes on the relevant tracks that are not the dragged frames
        unselectedKeyframes = new HashSet<BotKeyframe>[AnimationManager.Instance.selectedAnimationClip.durationInFrames + 1];
        foreach (BotAnimationTrack track in tracksToDraggedFrames.Keys)
        {
            var fullListFromClip = track.GetAllKeyframes();
            foreach (BotKeyframe keyframe in fullListFromClip) // if this isn't being dragged, add it to [unselected]
            {
                // A keyframe counts as unselected unless that same object is in the dragged set
                // for its frame; other keyframes on the same frame still count.
                if ((draggedKeyframes[keyframe.Frame] == null || !draggedKeyframes[keyframe.Frame].Contains(keyframe)))
                {
                    if (unselectedKeyframes[keyframe.Frame] == null)
                        unselectedKeyframes[keyframe.Frame] = new HashSet<BotKeyframe>();
                    unselectedKeyframes[keyframe.Frame].Add(keyframe);                
                }
            }
        }

        // Before-states are taken here, before any change, one for each dragged keyframe of each
        // kind.
        for (int i = 0; i < draggedKeyframes.Length; ++i)
        {
            if (draggedKeyframes[i] != null)
            {
                foreach (BotKeyframe keyframe in draggedKeyframes[i])
                {
                    if(keyframe is MovementKeyframe)
                    {
                        finalEditedMovementKeyframeCommands.Add(new MovementKeyframeEditedCommandState(keyframe as MovementKeyframe));
                        // Marked so that neighbour captures during the drag don't take a second,
                        // later state of this keyframe.
                        movementKeyframesWithCommandStates.Add(keyframe);

                    }
                    if(keyframe is MediaKeyframe)
                    {
                        finalEditedMediaKeyframeCommands.Add(new MediaKeyframeEditedCommandState(keyframe as MediaKeyframe));
                    }
                    if(keyframe is OnOffKeyframe)
                    {
                        finalEditedOnOffKeyframeCommands.Add(new OnOffKeyframeEditedCommandState(keyframe as OnOffKeyframe));
                    }
                    if(keyframe is TriggerKeyframe)
                    {
                        finalEditedTriggerKeyframeCommands.Add(new TriggerKeyframeEditedCommandState(keyframe as TriggerKeyframe));
                    }
                }
            }
        }

        // The first HandleDrag measures from these values. With useMousePosForTime the frame is
        // read from the pointer's x position instead of from startFrame.
        lastDraggedMovement = dragMovementOrigin;
        if (useMousePosForTime)
            lastDraggedFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);
        else
            lastDraggedFrame = startFrame;

        var clipDurationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
        int? lowestFrame = null;
        int? highestFrame = null;
        // Finds the earliest and latest frames among the dragged keyframes.
        for (int frameNumber = 0; frameNumber < draggedKeyframes.Length; ++frameNumber)
        {
            if (draggedKeyframes[frameNumber] != null)
            {
                foreach (BotKeyframe keyframe in draggedKeyframes[frameNumber])
                {
                    if (!lowestFrame.HasValue || keyframe.Frame < lowestFrame)
                        lowestFrame = keyframe.Frame;
                    if (!highestFrame.HasValue || keyframe.Frame > highestFrame)
                        highestFrame = keyframe.Frame;
                }
            }
        }

        // Example: startFrame 50, keyframes from frame 20 to frame 80 and a clip of 100 frames
        // give bounds of 30 to 70. A pointer at 30 moves the keyframes by -20, putting the first
        // at 0; a pointer at 70 moves them by +20, putting the last at 100. With nothing dragged,
        // the bounds are startFrame and startFrame plus the duration.
        minimumTargetFrame = startFrame - (lowestFrame.HasValue ? lowestFrame.Value : 0);
        maximumTargetFrame = startFrame + clipDurationInFrames - (highestFrame.HasValue ? highestFrame.Value : 0);

        // Sets supressRecacheAutoX on each track with dragged keyframes for the whole drag;
        // HandleDragEnd clears it again.
        foreach (BotAnimationTrack track in tracksToDraggedFrames.Keys)
        {
            track.supressRecacheAutoX = true;
        }
    }

    /// <summary>
    /// Applies one pointer move. In the graph view the value step runs first, then the time step.
    /// Change events and a jog to the current playtime follow only if something changed.
    /// </summary>
    public void HandleDrag(Vector2 mousePositionInContainer)
    {
        var movementUpdated = false;
        var timeUpdated = false;
        if (inGraph)
        {
            // The delta is taken from the last applied value, so keyframes shift step by step: a
            // last value of 0.4 and a new value of 0.55 add 0.15 to each dragged movement
            // keyframe.
            float updatedMovement = graphView.GetMovementFromYPositionInRect(mousePositionInContainer.y);
            var movementDelta = updatedMovement - lastDraggedMovement;
            if (!LockX)
            {
                // Nearly equal values don't set movementUpdated, so no change event is sent for
                // them.
                if (!Mathf.Approximately(lastDraggedMovement, updatedMovement))
                {
                    movementUpdated = true;
                }
                for (int i = 0; i < draggedKeyframes.Length; ++i)
                {
                    if (draggedKeyframes[i] != null)
                    {
                        foreach (BotKeyframe keyframe in draggedKeyframes[i])
                        {
                            if (keyframe is MovementKeyframe)
                            {
                                // ModifyMovement rebalances the neighbours too: each gets a
                                // before-state first, so undo restores their handles.
                                foreach (BotKeyframe neighbour in new[] { keyframe.animationTrack.GetKeyframeBeforeKeyframe(keyframe), keyframe.animationTrack.GetKeyframeAfterKeyframe(keyframe) })
                                {
                                    if (neighbour is MovementKeyframe && movementKeyframesWithCommandStates.Add(neighbour))
                                    {
                                        finalEditedMovementKeyframeCommands.Add(new MovementKeyframeEditedCommandState(neighbour as MovementKeyframe));
                                    }
                                }
                                (keyframe as MovementKeyframe).ModifyMovement(movementDelta);
                            }
                        }
                    }
                }
                // Saved only while LockX is off, so the first delta after unlocking spans all
                // pointer movement made while locked.
                lastDraggedMovement = updatedMovement;
            }
        }

        // The pointer frame is clamped first, so dragging past either end of the clip holds the
        // keyframes at the edge instead of ignoring the move.
        var updatedFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);
        updatedFrame = Mathf.Clamp(updatedFrame, minimumTargetFrame, maximumTargetFrame);
        if (!LockY && updatedFrame != lastDraggedFrame)// do we have a frame change
        {
            timeUpdated = true;
            int frameChange = updatedFrame - lastDraggedFrame;
            var clipDurationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;

            for (int i = 0; i < draggedKeyframes.Length; ++i)
            {
                if (draggedKeyframes[i] != null)
                {
                    foreach (BotKeyframe keyframe in draggedKeyframes[i])
                    {
                        // If any keyframe would still land outside 0 to the clip's duration, the
                        // whole time step stops: the method returns before anything moves or
                        // lastDraggedFrame changes.
                        var targetFrame = keyframe.Frame + frameChange;
                        if (targetFrame < 0 || targetFrame > clipDurationInFrames)
                            return;
                    }
                }
            }

            lastDraggedFrame = updatedFrame;


            // Auto-bezier keyframes among the dragged ones and their current neighbours are
            // gathered before the move, so neighbours that a keyframe leaves behind also get
            // rebalanced. The loop after the move adds its new neighbours.
            var movementKeyframesToReballance = new HashSet<MovementKeyframe>();
            for (int i = 0; i < draggedKeyframes.Length; ++i)
            {
                if (draggedKeyframes[i] != null) // add the collection for this frame
                {
                    foreach (BotKeyframe keyframe in draggedKeyframes[i])
                    {
                        if (keyframe is MovementKeyframe && (keyframe as MovementKeyframe).HandleType == MovementKeyframe.MovementHandleType.AutoBezier &&
                            !movementKeyframesToReballance.Contains(keyframe as MovementKeyframe))
                        {
                            movementKeyframesToReballance.Add(keyframe as MovementKeyframe);
                        }

                        var priorKeyframe = keyframe.animationTrack.GetKeyframeBeforeKeyframe(keyframe);
                        if (priorKeyframe != null && priorKeyframe is MovementKeyframe && (priorKeyframe as MovementKeyframe).HandleType == MovementKeyframe.MovementHandleType.AutoBezier &&
                            !movementKeyframesToReballance.Contains(priorKeyframe as MovementKeyframe))
                        {
                            movementKeyframesToReballance.Add(priorKeyframe as MovementKeyframe);
                        }

                        var nextKeyframe = keyframe.animationTrack.GetKeyframeAfterKeyframe(keyframe);
                        if (nextKeyframe != null && nextKeyframe is MovementKeyframe && (nextKeyframe as MovementKeyframe).HandleType == MovementKeyframe.MovementHandleType.AutoBezier &&
                            !movementKeyframesToReballance.Contains(nextKeyframe as MovementKeyframe))
                        {
                            movementKeyframesToReballance.Add(nextKeyframe as MovementKeyframe);
                        }
                    }
                }
            }

            //find the new selection as unselectedKeyframes offset by the first selected keyframe
            var offsetFromStart = updatedFrame - dragStartFrame;
            // A dragged keyframe lands on an unselected keyframe when its start frame plus
            // offsetFromStart equals that keyframe's frame on the same track. Example: a drag from
            // 50 to 55 gives an offset of 5, so an unselected keyframe at 25 is covered by a
            // dragged keyframe on its track that started at 20.
            List<BotKeyframe> newSelectionKeyframes = new List<BotKeyframe>();
            for (int frameNumber = 0; frameNumber < unselectedKeyframes.Length; ++frameNumber)
            {
                if (unselectedKeyframes[frameNumber] != null)
                {
                    foreach (BotKeyframe keyframe in unselectedKeyframes[frameNumber])
                    {
                        var checkFrame = keyframe.Frame - offsetFromStart;
                        if (checkFrame >= 0 && checkFrame < draggedKeyframes.Length && draggedKeyframes[checkFrame] != null)
                        {
                            foreach (BotKeyframe checkKeyframe in draggedKeyframes[checkFrame])
                            {
                                if (keyframe.animationTrack == checkKeyframe.animationTrack)
                                {
                                    newSelectionKeyframes.Add(keyframe);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //find the keyframes out of that new selection that are obscuring keyframes and move maintain a reference to them
            if (newSelectionKeyframes.Count > 0) 
            {
                // Covered keyframes are taken off their tracks and out of unselectedKeyframes but
                // kept in obscuredKeyframes, so they can be put back if the drag moves on.
                var newlyObscuredTracksToKeyframes = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(newSelectionKeyframes);
                foreach (var trackKVP in newlyObscuredTracksToKeyframes)
                {
                    foreach (var keyframeToRemove in trackKVP.Value) //remove them from the unselected track as well
                    {
                        obscuredKeyframes.Add(keyframeToRemove);
                        if (unselectedKeyframes[keyframeToRemove.Frame] != null && unselectedKeyframes[keyframeToRemove.Frame].Contains(keyframeToRemove))
                            unselectedKeyframes[keyframeToRemove.Frame].Remove(keyframeToRemove);
                    }
                    trackKVP.Key.RemoveKeyframes(trackKVP.Value, false);

                    // The removal command merges keyframes per track without duplicates, because
                    // the same keyframe can be covered again in a later step.
                    if (!finalObscuredKeyframesCommand.tracksToKeyframes.ContainsKey(trackKVP.Key))
                    {
                        finalObscuredKeyframesCommand.tracksToKeyframes.Add(trackKVP.Key, trackKVP.Value);
                    }
                    else
                    {
                        foreach (var keyframe in trackKVP.Value)
                        {
                            if (!finalObscuredKeyframesCommand.tracksToKeyframes[trackKVP.Key].Contains(keyframe))
                            {
                                finalObscuredKeyframesCommand.tracksToKeyframes[trackKVP.Key].Add(keyframe);
                            }
                        }
                    }
                }
            }

            //move all the selected keyframes to their new location
            var tracksWithMovedKeyframes = new HashSet<BotAnimationTrack>();

            for (int i = 0; i < draggedKeyframes.Length; ++i)
            {
                if (draggedKeyframes[i] != null)
                {
                    foreach (BotKeyframe keyframe in draggedKeyframes[i])
                    {
                        // Frames move by the change since the last step, not by the total offset
                        // from the start.
                        keyframe.animationTrack.MoveKeyframe(keyframe, keyframe.Frame + frameChange);
                        if (!tracksWithMovedKeyframes.Contains(keyframe.animationTrack))
                            tracksWithMovedKeyframes.Add(keyframe.animationTrack);
                    }
                }
            }

            Dictionary<BotAnimationTrack, HashSet<BotKeyframe>> newUnobscuredTracksToKeyframes = new Dictionary<BotAnimationTrack, HashSet<BotKeyframe>>();
            //restore any obscured keyframes that are no longer obscured
            foreach (BotKeyframe keyframe in obscuredKeyframes)
            {
                // An obscured keyframe's frame doesn't change while it is off the track, so
                // subtracting the current offset gives the start slot of any dragged keyframe now
                // sitting on it.
                var originalFrame = keyframe.Frame - offsetFromStart;
                bool notSelected = false;
                 //check to make sure it's not obscured again (i.e. it's not currently being dragged)
                 if (originalFrame < 0 || originalFrame >= draggedKeyframes.Length)
                {
                    notSelected = true;
                }
                else if (draggedKeyframes[originalFrame] == null)
                {
                    notSelected = true;
                }
                else
                {
                    bool foundSelected = false;
                    foreach (var draggedKeyframe in draggedKeyframes[originalFrame])
                    {
                        if (draggedKeyframe.animationTrack == keyframe.animationTrack)
                        {
                            foundSelected = true;
                            break;
                        }
                    }
                    notSelected = !foundSelected; 
                }

                // Only keyframes that no dragged keyframe on their own track now covers go back.
                if (notSelected)
                {
                    if (!newUnobscuredTracksToKeyframes.ContainsKey(keyframe.animationTrack))
                        newUnobscuredTracksToKeyframes.Add(keyframe.animationTrack, new HashSet<BotKeyframe>());
                    newUnobscuredTracksToKeyframes[keyframe.animationTrack].Add(keyframe);
                }
            }

            if (newUnobscuredTracksToKeyframes.Count > 0)
            {
                foreach (var trackKVP in newUnobscuredTracksToKeyframes)
                {
                    foreach (var keyframeToAdd in trackKVP.Value) //add them to the unselected track as well
                    {
                        obscuredKeyframes.Remove(keyframeToAdd);

                        if (unselectedKeyframes[keyframeToAdd.Frame] == null)
                            unselectedKeyframes[keyframeToAdd.Frame] = new HashSet<BotKeyframe>();
                        unselectedKeyframes[keyframeToAdd.Frame].Add(keyframeToAdd);
                    }
                    // Returned keyframes are re-added to their tracks and dropped from the removal
                    // command, so that command never lists a keyframe that is back in place.
                    trackKVP.Key.AddKeyframes(trackKVP.Value.ToList());

                    if (finalObscuredKeyframesCommand.tracksToKeyframes.ContainsKey(trackKVP.Key))
                    {
                        foreach (var keyframe in trackKVP.Value)
                        {
                            if (finalObscuredKeyframesCommand.tracksToKeyframes[trackKVP.Key].Contains(keyframe))
                            {
                                finalObscuredKeyframesCommand.tracksToKeyframes[trackKVP.Key].Remove(keyframe);
                            }
                        }
                    }
                }
            }

            // Collects the neighbours after the move, which may differ from the neighbours before
            // it.
            for (int i = 0; i < draggedKeyframes.Length; ++i)
            {
                if (draggedKeyframes[i] != null)
                {
                    foreach (BotKeyframe keyframe in draggedKeyframes[i])
                    {
                        var priorKeyframe = keyframe.animationTrack.GetKeyframeBeforeKeyframe(keyframe);
                        if (priorKeyframe != null && priorKeyframe is MovementKeyframe && (priorKeyframe as MovementKeyframe).HandleType == MovementKeyframe.MovementHandleType.AutoBezier &&
                            !movementKeyframesToReballance.Contains(priorKeyframe as MovementKeyframe))
                        {
                            movementKeyframesToReballance.Add(priorKeyframe as MovementKeyframe);
                        }

                        var nextKeyframe = keyframe.animationTrack.GetKeyframeAfterKeyframe(keyframe);
                        if (nextKeyframe != null && nextKeyframe is MovementKeyframe && (nextKeyframe as MovementKeyframe).HandleType == MovementKeyframe.MovementHandleType.AutoBezier &&
                            !movementKeyframesToReballance.Contains(nextKeyframe as MovementKeyframe))
                        {
                            movementKeyframesToReballance.Add(nextKeyframe as MovementKeyframe);
                        }
                    }
                }
            }

            foreach (MovementKeyframe keyframe in movementKeyframesToReballance)
            {
                // Rebalanced neighbours that were not dragged get a before-state here, before they
                // first change, so undo can also restore their handles.
                if (!movementKeyframesWithCommandStates.Contains(keyframe))
                {
                    finalEditedMovementKeyframeCommands.Add(new MovementKeyframeEditedCommandState(keyframe));
                    movementKeyframesWithCommandStates.Add(keyframe);
                }
                keyframe.ReballanceAutoBezier(false);
            }

            // Sends one change event per track with dragged keyframes, after all moves and
            // rebalancing are done.
            foreach (var trackFramesKVP in tracksToDraggedFrames)
            {
                var framesList = trackFramesKVP.Value;
                foreach (BotKeyframe keyframe in framesList)
                {
                    if(keyframe.animationTrack == trackFramesKVP.Key)
                    {
                        if(!framesList.Contains(keyframe))
                        {
                            framesList.Add(keyframe);
                        }
                    }
                }
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(trackFramesKVP.Key, framesList.ToList(), true));
            }

            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime();
        }
        else if (movementUpdated)
        {
            // Without a time step, a value change still sends one event per track, with the last
            // flag false instead of true.
            foreach (var trackFramesKVP in tracksToDraggedFrames)
            {
                var framesList = trackFramesKVP.Value;
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(trackFramesKVP.Key, framesList.ToList(), false));
            }
        }

        if (movementUpdated || timeUpdated)
        {
            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime();
        }
    }

    /// <summary>
    /// Ends the drag: records after-states, builds one undo step from every command state and
    /// clears supressRecacheAutoX. It relies on the state that HandleDragStart set up.
    /// </summary>
    public void HandleDragEnd()
    {
        foreach (var mediaCommand in finalEditedMediaKeyframeCommands)
        {
            mediaCommand.Recapture();
        }

        List<MovementKeyframeEditedCommandState> commandsToRemove = new List<MovementKeyframeEditedCommandState>();

        foreach (var movementCommand in finalEditedMovementKeyframeCommands)
        {
            // Movement keyframes that finished the drag removed under a dragged keyframe are left
            // out of the step, since the removal command already holds them.
            if(finalObscuredKeyframesCommand.ContainsKeyframe(movementCommand.keyframe))
            {
                commandsToRemove.Add(movementCommand);
            }
            else
            {
                // Auto handles were held at their lengths through the drag; they now reach a third
                // of the way to the keyframe's neighbours again.
                movementCommand.keyframe.CacheDesiredXForAutoBezier();
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(movementCommand.keyframe, false));
                movementCommand.Recapture();
            }
        }

        // Removed after the loop, because a HashSet can't be changed while it is being enumerated.
        foreach (var toRemove in commandsToRemove)
        {
            finalEditedMovementKeyframeCommands.Remove(toRemove);
        }

        foreach (var onOffCommand in finalEditedOnOffKeyframeCommands)
        {
            onOffCommand.Recapture();
        }

        foreach (var triggerCommand in finalEditedTriggerKeyframeCommands)
        {
            triggerCommand.Recapture();
        }

        // The order is media, movement, on/off, trigger, and the removal command is then put ahead
        // of them all.
        List<ICommandState> keyframeCommands = new List<ICommandState>();
        keyframeCommands.AddRange(finalEditedMediaKeyframeCommands);
        keyframeCommands.AddRange(finalEditedMovementKeyframeCommands);
        keyframeCommands.AddRange(finalEditedOnOffKeyframeCommands);
        keyframeCommands.AddRange(finalEditedTriggerKeyframeCommands);

        finalObscuredKeyframesCommand.strictReferenceEquality = true;
        // First in the step, so that undo brings the covered keyframes back once the dragged ones
        // have left their frames.
        keyframeCommands.Insert(0, finalObscuredKeyframesCommand);

        StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(keyframeCommands, "Keyframe Edited"));

        List<BotKeyframe> currentlySelectedKeyframes = new List<BotKeyframe>();
        foreach (var selection in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
        {
            currentlySelectedKeyframes.Add(selection as BotKeyframe);
        }

        List<BotAnimationTrack> tracksWithSelections = new List<BotAnimationTrack>();
        foreach (var keyframe in currentlySelectedKeyframes)
        {
            if (!tracksWithSelections.Contains(keyframe.animationTrack))
                tracksWithSelections.Add(keyframe.animationTrack);
        }

        // Clears the flag set at drag start on the tracks of the keyframes selected at this point.
        foreach (var track in tracksWithSelections)
        {
            track.supressRecacheAutoX = false;
        }
    }
}
