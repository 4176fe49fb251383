/*
 * Shows a hardware driver's status as a transition state named after a colour. Configure sets the
 * state from the status stored in the manager's metadata, and later status-change events for the
 * same controller move it again. The object listens for events from Awake until OnDestroy.
 */
using BotTangoSerial;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;

/// <summary>
/// Shows a hardware driver's status as a colour, each colour a state of this object: green when it
/// is connected, yellow while it waits or is switched off, red when the user must act.
/// </summary>
public class ControllerStatusIndicator : TransitionableObject, IEventResponder
{
    private SerialController serialController;

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        // When no events manager instance is left, there is nothing to deregister from.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Configure(SerialController controller)
    {
        serialController = controller;
        // Refresh looks the controller up in the manager's metadata, so Configure needs a
        // controller the manager already holds.
        Refresh();
    }

    public void Refresh()
    {
        // The colour's enum name, such as Green, is the name of the state to transition to.
        TransitionTo(GetColor(SerialCommsManager.Instance.controllerMetaData[serialController].Status).ToString(), false);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ControllerStatusChanged statusChanged && statusChanged.controller == serialController)
        {
            TransitionTo(GetColor(statusChanged.status).ToString());
        }
    }

    public static StatusIndicatiorColor GetColor(SerialControllerStatus status)
    {
        switch (status)
        {
            case SerialControllerStatus.Connected:
            case SerialControllerStatus.UploadingSuccess:
                return StatusIndicatiorColor.Green;
            case SerialControllerStatus.MasterNotLive:
            case SerialControllerStatus.ControllerNotLive:
            case SerialControllerStatus.PortStillClosing:
            case SerialControllerStatus.WaitingForNetworkConnection:
            case SerialControllerStatus.WaitingForHandshake:
            case SerialControllerStatus.NotAcceptingCommands:
            case SerialControllerStatus.Resetting:
            case SerialControllerStatus.Uploading:
                return StatusIndicatiorColor.Yellow;
            // Any status not listed above, such as a failure, shows red.
            default:
                return StatusIndicatiorColor.Red;
        }
    }
}
