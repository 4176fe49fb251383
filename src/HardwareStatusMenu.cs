using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;

/// <summary>
/// The hardware menu's status tab: a line per driver with its name and status.
/// </summary>
public class HardwareStatusMenu : MonoBehaviour, IEventResponder
{
    [SerializeField] TextMeshProUGUI lineTemplate;

    List<TextMeshProUGUI> lines = new List<TextMeshProUGUI>();

    /// <summary>
    /// The tab follows the drivers while it is shown; a hidden tab is rebuilt when it is switched to.
    /// </summary>
    public void Configure()
    {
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
        if (gameObject.activeInHierarchy &&
            (baseEvent is UIEvent_ControllerStatusChanged || baseEvent is UIEvent_ControllerCreated ||
             baseEvent is UIEvent_ControllerDestroyed || baseEvent is UIEvent_UndoStackChanged))
        {
            Rebuild();
        }
    }

    public void Rebuild()
    {
        foreach (TextMeshProUGUI line in lines)
        {
            Destroy(line.gameObject);
        }
        lines.Clear();

        foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            SerialControllerMetaData metaData = SerialCommsManager.Instance.controllerMetaData[controller];
            TextMeshProUGUI line = Instantiate(lineTemplate, lineTemplate.transform.parent);
            line.text = metaData.Name + ": " + metaData.Status;
            line.gameObject.SetActive(true);
            lines.Add(line);
        }
    }
}
