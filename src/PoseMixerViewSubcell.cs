/*
 * One row of a pose mixer's UI, showing a slider, a name and a value for a single target pose.
 * Configure binds the row to the mixer and pose, optionally registers it with the blend-target
 * selection, and subscribes it to color and name events. Dragging the slider writes the value into
 * the mixer driver's current dimensional target at this pose's index and sends an instant jog. In
 * animate mode, OnSlideStart opens an undo collapse, HandleSlide captures the keyframe at the
 * selected frame once per drag, and OnSlideComplete registers that capture and closes the
 * collapse. The two private keyframe fields hold this per-drag state and are reset only in
 * OnSlideComplete.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PoseMixerViewSubcell : MonoBehaviour, ISelectableView, IEventResponder
{
    [SerializeField]
    Slider slider;

    [SerializeField]
    TextMeshProUGUI nameText;

    [SerializeField]
    TextMeshProUGUI valueText;

    [SerializeField]
    TweenedTransitionableObject selectionTween;


    [SerializeField]
    private List<ColorModifier> colorModifiers;

    private PoseMixer poseMixer;
    private TargetPose tp;

    /// <summary>
    /// Holds the keyframe capture for the current drag. It is set on the first slide step that
    /// finds a keyframe and stays set until OnSlideComplete registers it with undo.
    /// </summary>
    private DimensionalKeyframeEditedCommandState dimensionalKeyframeEditedCommandState; 
    private bool doNotCreateModifiedCommandState = false; // thiss is set to true if you change the value withotu having a keyframe

    public void Configure(PoseMixer poseMixer, TargetPose tp, bool shouldRegister)
    {
        this.poseMixer = poseMixer;
        this.tp = tp;

        // SetValueWithoutNotify inside UpdateView shows the current value without triggering
        // HandleSlide.
        UpdateView(poseMixer.GetAnimatableDriver().GetCurrentTarget());

        nameText.text = tp.Name;

        // The selection highlight is shown only when the row is registered and its pose is already
        // selected. Otherwise it is hidden, with IgnoreNextSetInactive called before Hide, as
        // SetViewUnselected also does.
        if (shouldRegister)
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(tp, this);

            if (StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(tp))
                selectionTween.Show(false);
            else
            {
                selectionTween.IgnoreNextSetInactive();
                selectionTween.Hide(false);
            }
        }
        else
        {
            selectionTween.IgnoreNextSetInactive();
            selectionTween.Hide(false);
        }

        // OnDestroy undoes this registration; its null check covers the case where the events
        // manager no longer exists.
        EventsManager.Instance.RegisterResponder(this, true);

        UpdateColor();

    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public ISelectable GetSelectable()
    {
        return tp;
    }

    public void HandleSlide(float val)
    {
        // Any slider movement first makes the mixer the only selected part.
        if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != poseMixer)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(poseMixer);
        }

        valueText.text = val.ToString("f2");

        // The pose's position in targetPoses indexes both the target's targetMovements and the
        // track's internalTracks. The driver's current target object is changed in place.
        int targetIndex = poseMixer.targetPoses.IndexOf(tp);
        DimensionalMovementDriverTarget target = poseMixer.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget;
        target.targetMovements[targetIndex] = new MovementDriverTarget(poseMixer.GetAnimatableDriver(), val);

        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>() { target };

        // The first call in a drag creates the capture before this step's jog and event are sent.
        // Later calls in the same drag recapture it.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            
            DimensionalAnimationTrack dimAnimTrack = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(poseMixer) as DimensionalAnimationTrack;
            if (dimAnimTrack == null)
            {
                // With no track for this mixer, nothing is captured for the rest of the drag.
                doNotCreateModifiedCommandState = true; // no track -> no command
            }
            else
            {            
                // check for keyframe
                if (!doNotCreateModifiedCommandState && dimensionalKeyframeEditedCommandState == null)
                {
                    // Only the keyframe at the selected frame on this pose's sub-track is
                    // captured. If no keyframe sits on that frame, capturing is switched off until
                    // the drag ends.
                    List<MovementKeyframe> movementKeyframes = new List<MovementKeyframe>();
                    MovementKeyframe subKeyframe = dimAnimTrack.internalTracks[targetIndex].GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
                    if(subKeyframe != null)
                    {
                        movementKeyframes.Add(subKeyframe);
                    }                    

                    if(movementKeyframes.Count > 0)
                    {
                        dimensionalKeyframeEditedCommandState = new DimensionalKeyframeEditedCommandState(movementKeyframes);
                    }
                    else
                    {
                        doNotCreateModifiedCommandState = true;
                    }
                }
                else if (!doNotCreateModifiedCommandState && dimensionalKeyframeEditedCommandState != null)
                {
                    // Later steps of the same drag refresh the existing capture instead of
                    // building a new one.
                    dimensionalKeyframeEditedCommandState.Recapture();
                }
            }            
        }

        // The jog is sent in every mode and carries only this mixer's target. Only animate mode
        // also raises the keyframe-eligible event with the pose index.
        Jogger.JogParams jogParams = new Jogger.JogParams(targets)
        {
            instant = true,
        };

        Jogger.SendJog(jogParams);

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets, targetIndex));
        }
    }

    public void SetViewSelected()
    {
        selectionTween.Show();
    }

    public void SetViewUnselected()
    {
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    public void RegisterSelectableView()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(tp, this);
    }

    public void DeregisterSelectableView()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(tp, this);
    }

    public void UpdateView(IAnimatableDriverTarget target)
    {
        // Reads this pose's entry from the given target using the same index as HandleSlide and
        // shows it with two decimals, so 0.5 appears as "0.50".
        int targetIndex = poseMixer.targetPoses.IndexOf(tp);
        DimensionalMovementDriverTarget dimensionalTarget = target as DimensionalMovementDriverTarget;
        float value = dimensionalTarget.targetMovements[targetIndex].targetMovement;
        slider.SetValueWithoutNotify(value);
        valueText.text = value.ToString("f2");
    }

    public void OnClickDetails()
    {
        // When the mixer is not the only selected part, a click just selects it. After that, Ctrl
        // or Command toggles this pose in the blend-target selection, Shift adds it, and a plain
        // click replaces the selection unless the pose is already selected.
        if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != poseMixer)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(poseMixer);
        }
        else
        {
            // either add or toggle
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
            {
                if (StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(tp))
                {
                    StudioSelectionManager.Instance.BlendTargetSelectionSet.RemoveFromSelection(tp);
                }
                else
                {
                    StudioSelectionManager.Instance.BlendTargetSelectionSet.AddToSelection(tp);
                }
            }
            else
            {

                // either add or set
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    StudioSelectionManager.Instance.BlendTargetSelectionSet.AddToSelection(tp);
                }
                else
                {
                    if (!StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(tp))
                    {
                        StudioSelectionManager.Instance.BlendTargetSelectionSet.SetSelection(tp);
                    }
                }

            }
        }
    }


    void UpdateColor()
    {
        foreach (var modifier in colorModifiers)
        {
            modifier.SetColor(tp.Color);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Events for other parts are ignored. A color change repaints every modifier, and a
        // hierarchy change refreshes the name.
        if (baseEvent is UIEvent_PartChangedColor colorChangedEvent)
        {
            if (colorChangedEvent.part != tp)
                return;
            UpdateColor();
        }
        else if (baseEvent is UIEvent_PartChangedForHierarchy partChangedEvent)
        {
            if (partChangedEvent.part != tp)
                return;

            nameText.text = tp.Name;
        }
    }

    public void OnSlideStart()
    {
        // Paired with EndCommandCollapse in OnSlideComplete; both calls are gated on animate mode.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.BeginCommandCollapse("Pose Mixer Animated");
        }
    }

    public void OnSlideComplete()
    {
        // Clearing the flag lets the next drag capture again. The capture is refreshed once more
        // so it holds the final value before it goes to undo, and is then cleared.
        doNotCreateModifiedCommandState = false; // alows command creation again for future slides

        if (dimensionalKeyframeEditedCommandState != null)
        {
            dimensionalKeyframeEditedCommandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(dimensionalKeyframeEditedCommandState);
            dimensionalKeyframeEditedCommandState = null;
        }


        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.EndCommandCollapse();
        }
    }
}
