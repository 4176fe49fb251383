using BotTangoSerial;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;

/// <summary>
/// The hardware menu's details of the selected driver, where the user sets its name and how it
/// connects. Each change goes to the driver through SerialCommsManager.
/// </summary>
public class HardwareMenuDriverDetails : MonoBehaviour, IEventResponder
{
    [SerializeField] TextMeshProUGUI nameField;
    [SerializeField] TextMeshProUGUI pathField;
    [SerializeField] TextMeshProUGUI baudRateField;
    [SerializeField] TextMeshProUGUI networkPortField;

    SerialController serialController;

    SerialControllerMetaData MetaData
    {
        get
        {
            return SerialCommsManager.Instance.controllerMetaData[serialController];
        }
    }

    public void Configure(SerialController controller)
    {
        serialController = controller;
        nameField.text = MetaData.Name;
        pathField.text = MetaData.UseExactPath ? MetaData.SearchExactPath : MetaData.SearchQuery;
        baudRateField.text = MetaData.BaudRate.ToString();
        networkPortField.text = MetaData.networkPort.ToString();

        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ControllerSelected selected)
        {
            Configure(selected.controller);
        }
        else if (baseEvent is UIEvent_ControllerDestroyed destroyed && destroyed.controller == serialController)
        {
            // Undo can remove the shown driver; the default one is selected in its place.
            EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(SerialCommsManager.Instance.GetDefaultController()));
        }
        else if (baseEvent is UIEvent_UndoStackChanged undoStackChanged && undoStackChanged.commandState is SerialControllerNameChangedCommandState nameState && nameState.controller == serialController)
        {
            nameField.text = MetaData.Name;
        }
    }

    public void SetName(string name)
    {
        string oldName = MetaData.Name;
        MetaData.Name = name;
        StudioUndo.Instance.RegisterCommandState(new SerialControllerNameChangedCommandState(serialController, oldName, name));
        EventsManager.Instance.SendEvent(new UIEvent_ControllerNameChanged(serialController, name));
    }

    /// <summary>
    /// The communication type's index: serial or network.
    /// </summary>
    public void SetCommunicationType(int communicationType)
    {
        MetaData.communicationType = (SerialCommunicationType)communicationType;
        Reconnect();
    }

    /// <summary>
    /// The path field holds the exact path when this is on, the search query when it is off.
    /// </summary>
    public void SetUseExactPath(bool useExactPath)
    {
        MetaData.UseExactPath = useExactPath;
        pathField.text = useExactPath ? MetaData.SearchExactPath : MetaData.SearchQuery;
        Reconnect();
    }

    public void SetPath(string path)
    {
        if (MetaData.UseExactPath)
        {
            MetaData.SearchExactPath = path;
        }
        else
        {
            MetaData.SearchQuery = path;
        }
        Reconnect();
    }

    public void SetBaudRate(string baudRate)
    {
        if (int.TryParse(baudRate, out int value))
        {
            MetaData.BaudRate = value;
            Reconnect();
        }
    }

    public void SetNetworkPort(string networkPort)
    {
        if (int.TryParse(networkPort, out int value))
        {
            MetaData.networkPort = value;
            Reconnect();
        }
    }

    public void SetLive(bool live)
    {
        SerialCommsManager.Instance.SetControllerLive(serialController, live);
    }

    /// <summary>
    /// A started driver is stopped, and the manager's search opens it again with the new settings
    /// once its port has closed; one not started is opened at once.
    /// </summary>
    private void Reconnect()
    {
        if (serialController.IsStarted)
        {
            SerialCommsManager.Instance.StopController(serialController);
        }
        else
        {
            SerialCommsManager.Instance.AttemptOpenSerialController(serialController);
        }
    }
}
