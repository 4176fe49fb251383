/*
 * Shows one serial controller in the drivers list, with its name, a status indicator and a
 * selected or unselected look. The cell registers for events in Awake and unregisters in
 * OnDestroy. It responds to three kinds of event: name changes, selection events and undo or redo
 * of a rename. Clicking the cell sends a selection event only when this controller is not already
 * the selected one.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

public class HardwareMenuDriverCell : MonoBehaviour, IEventResponder
{
    public TransitionableObject selectedTransition;

    public TextMeshProUGUI controllerName;

    public ControllerStatusIndicator controllerStatusIndicator;

    /// <summary>
    /// Tracks the current look so SetSelected runs only when the state actually changes and
    /// transitions are not replayed.
    /// </summary>
    bool selected = false;

    BotTangoSerial.SerialController serialController;

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnEnable()
    {
        controllerStatusIndicator.Refresh();
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Configure(BotTangoSerial.SerialController controller)
    {
        serialController = controller;

        // Reads the display name from the controller metadata; the lookup uses the controller as
        // its key.
        controllerName.text = SerialCommsManager.Instance.controllerMetaData[serialController].Name;

        controllerStatusIndicator.Configure(controller);

        // Every Configure resets the cell to unselected, whatever was selected before.
        selectedTransition.TransitionTo("unselected", false);
        selected = false;
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_ControllerNameChanged nameChanged && nameChanged.controller == serialController)
        {
            controllerName.text = nameChanged.Name;
        }
        else if (baseEvent is UIEvent_ControllerSelected selectionEvent)
        {
            if(selectionEvent.controller == serialController && !selected)
            {
                SetSelected(true);
            }
            else if(selectionEvent.controller != serialController && selected)
            {
                SetSelected(false);
            }
        }
        else if(baseEvent is UIEvent_UndoStackChanged undoStackChanged && undoStackChanged.commandState is SerialControllerNameChangedCommandState nameState && nameState.controller == serialController)
        {
            if(undoStackChanged.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
            {
                controllerName.text = nameState.newName;
            }
            else if(undoStackChanged.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
            {
                controllerName.text = nameState.oldName;
            }
        }
    }

    public void HandleClick()
    {
        // When no selection event has been sent yet, the default controller counts as selected, so
        // clicking the default cell sends nothing, while clicking any other cell selects it.
        UIEvent_ControllerSelected prevSelectedEvent = EventsManager.Instance.GetLastSentEvent<UIEvent_ControllerSelected>();

        if(prevSelectedEvent != null)
        {
            if( prevSelectedEvent.controller != serialController)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(serialController));
            }
        }
        else if(serialController != SerialCommsManager.Instance.GetDefaultController())
        {
            EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(serialController));
        }
    }

    public void SetSelected(bool shouldBeSelected)
    {
        if (shouldBeSelected)
        {
            selectedTransition.TransitionTo("selected");
            selected = true;
        }
        else
        {
            selectedTransition.TransitionTo("unselected");
            selected = false;
        }
    }
}
