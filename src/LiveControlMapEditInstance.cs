/*
 * Runs one interactive session for adding, rebinding, configuring or practicing a live control
 * map. The caller sets rebindingParentScheme and, where needed, rebindingControlMap, then calls
 * one entry method. From there editState moves from choosing a part to choosing an input,
 * auto-binding and map settings, and the modals and hints are driven only by events sent through
 * EventsManager. In map settings and practice it builds an AnimationRecorder so inputs move parts
 * live, and Update feeds it once the initial jog has finished. The Done button or Dispose ends
 * practice, registers a newly added map with its parent scheme and closes the UI.
 */
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.InputSystem;

public class LiveControlMapEditInstance
{
    /// <summary>
    /// Set only when a new control is being added; OnFinishBinding or Dispose registers the map
    /// with the parent scheme once, then clears it.
    /// </summary>
    bool registerOnComplete = false;

    /// <summary>
    /// Non-null while map settings or practice are open; Update and JogToInput depend on it.
    /// </summary>
    AnimationRecorder practiceRecorder;

    public ControlScheme rebindingParentScheme;
    public ILiveControlMap rebindingControlMap;
    public int rebindingBindingIndex = 0;
    /// <summary>
    /// When true, the input-choosing methods create a fresh map from the selected part instead of
    /// changing rebindingControlMap.
    /// </summary>
    public bool rebindingIsNew = false;

    /// <summary>
    /// Any map held for editing counts, including when only its settings are open.
    /// </summary>
    public bool RebindingInProcess
    {
        get { return rebindingControlMap != null; }
    }

    /// <summary>
    /// True from SendJog until the jog reports completion, so the recorder is not updated while the
    /// jog runs.
    /// </summary>
    bool joggingToLiveInput = false;
    ISelectable selectable; 

    /// <summary>
    /// Dispose reads this to decide what to tear down: AutoBinding cancels the pending rebind and
    /// MapSettings finalizes the map.
    /// </summary>
    public EditState editState = EditState.SelectAnimatable;

    public enum EditState
    {
        SelectAnimatable,
        SelectInput,
        AutoBinding,
        MapSettings,
        Practice
    }

    /// <summary>
    /// Called each frame by ControlSchemeManager.Update.
    /// </summary>
    public void Update()
    {
        if(practiceRecorder != null && !joggingToLiveInput)
        {
            practiceRecorder.UpdateWhilePracticing();
        }
    }

    /// <summary>
    /// A part is offered only if it is animatable, no map in the scheme (as returned by
    /// GetControlMaps(true)) uses it or a sibling animatable of its driver, and no other animatable
    /// obscures it. For example, once one animatable on a driver is mapped, its siblings are no
    /// longer offered.
    /// </summary>
    public void BeginAddControl(ControlScheme scheme)
    {
        editState = EditState.SelectAnimatable;
        var selectableParts = new List<ISelectable>();

        rebindingParentScheme = scheme;

        var allAnimatables = PartDepot.Instance.GetAllAnimatables();

        foreach (var part in PartDepot.Instance.GetAllParts())
        {
            if(part is IAnimatable)
            {
                bool existsInOrDrivesControlSchemeMap = false;
                bool parentIsInMap = false;
                var sibs = (part as IAnimatable).GetAnimatableDriver().GetAllSiblingAnimatables();
                foreach (var map in scheme.GetControlMaps(true))
                {
                    if(map.animatable == part)
                    {
                        existsInOrDrivesControlSchemeMap = true;
                    }
                    if (sibs.Contains(map.animatable))
                    {
                        parentIsInMap = true;
                    }
                }

                bool isObscured = ObscuredAnimatableUtility.GetAnimatableThatObscuresAnimatable(part as IAnimatable, allAnimatables) != null;

                if (!existsInOrDrivesControlSchemeMap && !isObscured && !parentIsInMap)
                {
                    selectableParts.Add(part);
                }
            }
        }
        
        // Marks the session as a new control, but the map itself is created only when an input is
        // chosen.
        rebindingIsNew = true;
        registerOnComplete = true;
        EventsManager.Instance.SendEvent(new UIEvent_HideEditControlSchemeModal());

        // Selecting a part and dismissing the hint both end in OnAddControlSelection; dismissing
        // passes null.
        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectableParts, OnAddControlSelection);

        EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Select a part", "Select a part to add a control input.", ()=> OnAddControlSelection(null)));
    }

    /// <summary>
    /// Null means the selection was cancelled, so indication stops and the scheme modal returns.
    /// Otherwise the part is kept for the later CreateNewControlMap call.
    /// </summary>
    void OnAddControlSelection(ISelectable selectable)
    {
        editState = EditState.SelectInput;
        if (selectable == null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.CancelIndication();
            EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
            return;
        }

        this.selectable = selectable;

        EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        EventsManager.Instance.SendEvent(new UIEvent_ShowControlInputSelectionModal(this));
    }

    /// <summary>
    /// When a dimensional movement map is already being edited and one of its other maps is passed,
    /// the index is translated through the parent's overall indexes and the parent stays the edited
    /// map. If GetOverallBindingIndexesForSubmap returns [2, 3] and bindingIndex is 1,
    /// rebindingBindingIndex becomes 3. Otherwise the map and index replace the current ones.
    /// </summary>
    public void RebindInputOnMapAndBindingIndex(ILiveControlMap map, int bindingIndex)
    {
        editState = EditState.SelectInput;

        rebindingIsNew = false;
        if(map != rebindingControlMap && 
            rebindingControlMap is ControlMap_DimensionalMovement)
        {
            var dimensionalMap = rebindingControlMap as ControlMap_DimensionalMovement;
            var indexes = dimensionalMap.GetOverallBindingIndexesForSubmap(map);
            rebindingBindingIndex = indexes[bindingIndex];
        }
        else
        {
            rebindingControlMap = map;
            rebindingBindingIndex = bindingIndex;
        }

        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_ShowControlInputSelectionModal(this));
        EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
    }

    /// <summary>
    /// A new control gets a map from the selected part at index 0 with a fresh InputSystem
    /// provider. For an existing binding, the provider is reused only if it is already
    /// InputSystem-based; any other kind, such as audio, is replaced.
    /// </summary>
    public void RunAutoDetect(InputDevice requiredDevice)
    {
        editState = EditState.AutoBinding;

        IControlMapInputProvider inputProvider;
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
            inputProvider = new ControlMapInputProvider_InputSystem();
            inputProvider.Initialize();
        }
        else
        {
            var existingInput = rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex);
            if (existingInput is ControlMapInputProvider_InputSystem)
            {
                inputProvider = existingInput;
            }
            else
            {
                inputProvider = new ControlMapInputProvider_InputSystem();
                inputProvider.Initialize();
            }
        }

        // The listen is limited to the map's exclusive control types at this index, if any, and to
        // requiredDevice when given; the result arrives in OnRebindingOperationComplete.
        LiveInputUtilities.RunRebindingOperation(inputProvider,
            rebindingControlMap.GetExclusiveControlTypesForRebindIfAny(rebindingBindingIndex), 
            OnRebindingOperationComplete, requiredDevice);


        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        if (requiredDevice != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Set Control", "Press or use the control you would like to control this part on " +
                requiredDevice.displayName, AbortBinding));
        }
        else
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Set Control", "Press or use the control you would like to control this part on any connected device.", AbortBinding));
        }
    }

    /// <summary>
    /// Stores the detected provider at the current binding index, then opens map settings.
    /// </summary>
    public void OnRebindingOperationComplete(IControlMapInputProvider inputProvider)
    {
        rebindingControlMap.RecieveInputProvider(inputProvider, rebindingBindingIndex);
        ShowMapSettings();
    }

    /// <summary>
    /// Skips detection: the given control goes on a fresh provider, which always replaces the
    /// binding's existing one.
    /// </summary>
    public void DirectSetInputControlOnMap(InputControl inputControl)
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }
     
        var provider = new ControlMapInputProvider_InputSystem();
        provider.Initialize();
        provider.RecieveControl(inputControl);

        rebindingControlMap.RecieveInputProvider(provider, rebindingBindingIndex);
        ShowMapSettings();
    }

    /// <summary>
    /// An existing audio provider at the index is updated in place; any other provider is replaced
    /// by a new audio provider.
    /// </summary>
    public void SetAudioMediaPathOnMap(MediaPath mediaPath)
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }

        if (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) is ControlMapInputProvider_Audio)
        {
            (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) as ControlMapInputProvider_Audio).RecieveMediaPath(mediaPath);
        }
        else
        {
            var provider = new ControlMapInputProvider_Audio();
            provider.Initialize();
            provider.RecieveMediaPath(mediaPath);
            rebindingControlMap.RecieveInputProvider(provider, rebindingBindingIndex);
        }
        ShowMapSettings();
    }

    /// <summary>
    /// Same pattern as SetAudioMediaPathOnMap, but stores a microphone device name.
    /// </summary>
    public void SetMicrophoneDeviceOnMap(string microphoneDevice)
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }

        if (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) is ControlMapInputProvider_Audio)
        {
            (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) as ControlMapInputProvider_Audio).RecieveMicrophone(microphoneDevice);
        }
        else
        {
            var provider = new ControlMapInputProvider_Audio();
            provider.Initialize();
            provider.RecieveMicrophone(microphoneDevice);
            rebindingControlMap.RecieveInputProvider(provider, rebindingBindingIndex);
        }
        ShowMapSettings();
    }

    /// <summary>
    /// Opens the settings of an existing map without rebinding; registerOnComplete stays false, so
    /// nothing is registered again.
    /// </summary>
    public void SettingsMap(ILiveControlMap map)
    {
        editState = EditState.SelectAnimatable;
        rebindingControlMap = map;

        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_HideEditControlSchemeModal());
        ShowMapSettings();
    }

    void OnIndexRebindingCancel()
    {
        LiveInputUtilities.CancelActiveRebind();
        ShowMapSettings();
    }

    /// <summary>
    /// Serves as the dismiss action of the detection hint and the Done action of practice. Cleanup
    /// happens through ConfigurationCompleted, which ControlSchemeManager handles by disposing this
    /// session and jogging to the current playtime.
    /// </summary>
    private void AbortBinding()
    {
        if (practiceRecorder != null)
        {
            practiceRecorder.EndPractice();
        }
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
        EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapConfigurationCompleted());
    }

    /// <summary>
    /// Each call builds a new recorder for the edited map against the active scheme, or the first
    /// scheme when none is active, so its input drives parts while the settings are open.
    /// </summary>
    public void ShowMapSettings()
    {
        editState = EditState.MapSettings;

        // Done handler. It clears registerOnComplete and practiceRecorder before sending
        // ConfigurationCompleted, so the Dispose that follows neither registers the map nor ends
        // practice a second time.
        void OnFinishBinding()
        {
            if (registerOnComplete)
            {
                rebindingParentScheme.RegisterControlMap(rebindingControlMap);
                rebindingIsNew = false;
                registerOnComplete = false;
            }
            if (practiceRecorder != null)
            {
                practiceRecorder.EndPractice();
                practiceRecorder = null;
                AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(false, true);
            }
            rebindingControlMap.FinalizeAtRecordingEnd();
            EventsManager.Instance.SendEvent(new UIEvent_EndHint());
            EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
            EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapConfigurationCompleted());
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
        }

        if(ControlSchemeManager.Instance.activeControlScheme == null)
        {
            practiceRecorder = new AnimationRecorder(rebindingControlMap, ControlSchemeManager.Instance.controlSchemes[0]);
        }
        else
        {
            practiceRecorder = new AnimationRecorder(rebindingControlMap, ControlSchemeManager.Instance.activeControlScheme);
        }
        // Paired with FinalizeAtRecordingEnd in OnFinishBinding or Dispose.
        rebindingControlMap.InitializeForRecordingWillBegin(null);
        JogToInput();

        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_ShowControlMapConfiguration(rebindingControlMap));
        EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Finish Configuring Control", "You can now finish configuring this control. While you are setting it up, you can practice it live as well.",
            "Done", OnFinishBinding));
    }

    /// <summary>
    /// Practices the whole scheme rather than one map: the recorder starts at once, and the session
    /// ends through AbortBinding.
    /// </summary>
    public void Practice()
    {
        editState = EditState.Practice;

        EventsManager.Instance.SendEvent(new UIEvent_HideEditControlSchemeModal());
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Practice Controlling", "All the live inputs of the selected control scheme are enabled. You can now practice this control scheme.",
                "Done", AbortBinding));

        if (ControlSchemeManager.Instance.activeControlScheme == null)
        {
            practiceRecorder = new AnimationRecorder(0, ControlSchemeManager.Instance.controlSchemes[0]);
        }
        else
        {
            practiceRecorder = new AnimationRecorder(0, ControlSchemeManager.Instance.activeControlScheme);
        }
        practiceRecorder.InitializeRecordingNow();
        JogToInput();
    }

    /// <summary>
    /// Jogs every live driver target of the recorder. The flag is set before SendJog, so a
    /// completion that fires during the call still leaves it false.
    /// </summary>
    private void JogToInput()
    {
        if (practiceRecorder == null)
        {
            Debug.LogWarning("cant jog to current input, no active recorder");
            return;
        }
        
        var jogParams = new Jogger.JogParams(practiceRecorder.GetAllLiveDriverTargets());
        jogParams.onComplete += (bool didFinish) =>
        {
            joggingToLiveInput = false;
        };

        joggingToLiveInput = true;
        Jogger.SendJog(jogParams);
    }

    /// <summary>
    /// Called by ControlSchemeManager; the argument decides whether the scheme modal reopens.
    /// Practice always ends first, so the recorder stops before the UI closes.
    /// </summary>
    public void Dispose(bool returnToEditSchemeModal = true)
    {
        if (practiceRecorder != null)
        {
            practiceRecorder.EndPractice();
            practiceRecorder = null;
        }
        // A new control whose input was already chosen is registered even when the session ends
        // this way. If no input was chosen (no map yet, or still listening), nothing is added.
        if (registerOnComplete && rebindingControlMap != null && editState != EditState.AutoBinding)
        {
            rebindingParentScheme.RegisterControlMap(rebindingControlMap);
            rebindingIsNew = false;
            registerOnComplete = false;
        }

        // In auto-binding the pending input listen is cancelled; in map settings the edited map is
        // finalized and its configuration panel hidden.
        if (editState == EditState.AutoBinding)
        {
            LiveInputUtilities.CancelActiveRebind();
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
        }
        else if (editState == EditState.MapSettings)
        {
            if (rebindingControlMap != null)
            {
                rebindingControlMap.FinalizeAtRecordingEnd();
            }
            EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
        }

        EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        if (returnToEditSchemeModal)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
        }
    }
}
