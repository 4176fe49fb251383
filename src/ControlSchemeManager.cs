/*
 * Keeps the list of control schemes, which scheme is active, and a single reference to the current
 * live edit session, and reacts to app-wide events and input device changes. Start creates an
 * empty list and subscribes to EventsManager and InputSystem device changes, and OnDestroy undoes
 * both. Restoring, creating, duplicating and deleting schemes change the list and announce it
 * through EventsManager, while SetActiveControlScheme moves the lastSelected flag that
 * RestoreControlSchemes later reads back. Practice, BeginAddControl and SettingsMap each start a
 * new LiveControlMapEditInstance, which Update ticks every frame and HandleEvent disposes on a
 * mode switch, on configuration completion or before a file opens.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlSchemeManager : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// Cached on first access by searching the loaded scene; returns null while no such component
    /// exists.
    /// </summary>
    private static ControlSchemeManager _instance;
    public static ControlSchemeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ControlSchemeManager>();
            }
            return _instance;
        }
    }

    public ControlScheme activeControlScheme { get; private set; }

    public LiveControlMapEditInstance editInstance;

    /// <summary>
    /// Created empty in Start, then replaced wholesale by RestoreControlSchemes and when clearing
    /// for file opening.
    /// </summary>
    public List<ControlScheme> controlSchemes { get; private set; }

    void Start()
    {
        controlSchemes = new List<ControlScheme>();
        
        EventsManager.Instance.RegisterResponder(this);
        InputSystem.onDeviceChange += OnDeviceChange;
    }

    /// <summary>
    /// Added, Disconnected and Reconnected are forwarded to every scheme; other change kinds, such
    /// as Removed, are ignored.
    /// </summary>
    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        if (change == InputDeviceChange.Added || change == InputDeviceChange.Disconnected 
            || change == InputDeviceChange.Reconnected)
        {
            foreach (var scheme in controlSchemes)
            {
                scheme.HandleDeviceStateChange();
            }
        }
    }

    void OnDestroy()
    {
        // The null check covers teardown after EventsManager has already gone; the false argument
        // unregisters.
        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
        InputSystem.onDeviceChange -= OnDeviceChange;
    }

    /// <summary>
    /// Keeps the passed list itself, so later adds and removes change the caller's list. Every
    /// scheme runs InitAsRestored first, then the first one flagged lastSelected becomes active; if
    /// none is flagged, activeControlScheme keeps its previous value. No change event is sent and
    /// the save state is not marked dirty.
    /// </summary>
    public void RestoreControlSchemes(List<ControlScheme> controlSchemes)
    {
        this.controlSchemes = controlSchemes;
        foreach (var scheme in controlSchemes)
        {
            scheme.InitAsRestored();
        }

        if (controlSchemes.Count > 0)
        {
            foreach (var scheme in controlSchemes)
            {
                if (scheme.lastSelected)
                {
                    activeControlScheme = scheme;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A mode switch disposes the session without reopening the scheme modal, completed
    /// configuration disposes it and reopens the modal, and file clearing also resets the scheme
    /// list and active scheme.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_SetModeHardware || baseEvent is UIEvent_SetModeMedia)
        {
            if (editInstance != null)
            {
                editInstance.Dispose(false);
                editInstance = null;

                EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
            }
        }
        else if(baseEvent is UIEvent_ControlMapConfigurationCompleted)
        {
            if (editInstance != null)
            {
                editInstance.Dispose(true);
                editInstance = null;

                // Once the session's practice recorder has ended, playback is jogged back to the
                // current playtime.
                AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(false, true);
            }
        }
        else if (baseEvent is UIEvent_ClearForFileOpening)
        {
            activeControlScheme = null;
            controlSchemes = new List<ControlScheme>();

            if (editInstance != null)
            {
                editInstance.Dispose(false);
                editInstance = null;
            }
        }
    }

    public ControlScheme CreateNewControlScheme()
    {
        // Every new scheme gets the same name; it is appended and not made active.
        var scheme = new ControlScheme("New Control Scheme");
        controlSchemes.Add(scheme);
        EventsManager.Instance.SendEvent(new UIEvent_ControlSchemeCreated());

        return scheme;
    }

    /// <summary>
    /// Moves lastSelected from the old scheme to the new one so at most one scheme carries it. Null
    /// clears the selection. The event and dirty flag are sent even when the same scheme is passed
    /// again.
    /// </summary>
    public void SetActiveControlScheme(ControlScheme controlScheme)
    {
        if (activeControlScheme != null)
        {
            activeControlScheme.lastSelected = false;
        }

        activeControlScheme = controlScheme;

        if (activeControlScheme != null)
        {
            activeControlScheme.lastSelected = true;
        }

        EventsManager.Instance.SendEvent(new UIEvent_ActiveControlSchemeChanged());

        StudioSaveLoad.SetSaveStateDirty();
    }

    public void Update()
    {
        if(editInstance != null)
        {
            editInstance.Update();
        }
    }

    /// <summary>
    /// The successor is picked before removal: the neighbour before the deleted scheme, or the one
    /// after if it was first. With [A, B, C], deleting A picks B and deleting C picks B; with a
    /// single scheme the successor is null. It is applied only if the deleted scheme was active.
    /// </summary>
    public void DeleteControlScheme(ControlScheme scheme)
    {
        if (controlSchemes.Contains(scheme))
        {
            bool changeActive = activeControlScheme == scheme;
            ControlScheme newActiveScheme = null;

            if(controlSchemes.Count > 1)
            {
                var index = controlSchemes.IndexOf(scheme);
                if(index == 0)
                {
                    index++;
                }
                else
                {
                    index--;
                }

                newActiveScheme = controlSchemes[index];
            }

            controlSchemes.Remove(scheme);
            EventsManager.Instance.SendEvent(new UIEvent_ControlSchemeRemoved());

            if(changeActive)
            {
                SetActiveControlScheme(newActiveScheme);
            }
        }
        else
        {
            Debug.LogError("Invalid control scheme deleted: " + scheme.name);
        }
    }

    /// <summary>
    /// The clone is appended and made active, so a created event is followed by an active-changed
    /// event.
    /// </summary>
    public ControlScheme DuplicateControlScheme(ControlScheme scheme)
    {
        var newScheme = scheme.Clone();
        controlSchemes.Add(newScheme);
        EventsManager.Instance.SendEvent(new UIEvent_ControlSchemeCreated());
        SetActiveControlScheme(newScheme);
        return newScheme;
    }

    /// <summary>
    /// Each of these entry points replaces editInstance with a fresh session.
    /// </summary>
    public void Practice()
    {
        editInstance = new LiveControlMapEditInstance();
        editInstance.Practice();
    }

    public void BeginAddControl(ControlScheme selected)
    {
        editInstance = new LiveControlMapEditInstance();
        editInstance.rebindingParentScheme = selected;
        editInstance.BeginAddControl(selected);
    }

    public void SettingsMap(ILiveControlMap map)
    {
        editInstance = new LiveControlMapEditInstance();
        // Uses the active scheme as the parent, whereas BeginAddControl takes the parent as an
        // argument.
        editInstance.rebindingParentScheme = activeControlScheme;
        editInstance.rebindingControlMap = map;
        editInstance.SettingsMap(map);
    }

    /// <summary>
    /// Does nothing when no session is open.
    /// </summary>
    public void RebindInputOnMapAndBindingIndex(ILiveControlMap map, int bindingIndexOnBind)
    {
        if (editInstance != null)
        {
            editInstance.RebindInputOnMapAndBindingIndex(map, bindingIndexOnBind);
        }
    }

    /// <summary>
    /// Targets binding index 0 of the given map.
    /// </summary>
    public void RebindInputOnMapAndBindingIndex(ILiveControlMap subMap)
    {
        if (editInstance != null)
        {
            editInstance.RebindInputOnMapAndBindingIndex(subMap, 0);
        }
    }
}
