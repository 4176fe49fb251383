using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// The hardware menu's list of drivers: a cell per driver, in the drivers' order, added and removed
/// as drivers are created and destroyed.
/// </summary>
public class HardwareMenuDriversList : MonoBehaviour, IEventResponder
{
    [SerializeField] HardwareMenuDriverCell driverCellTemplate;
    [SerializeField] Transform content;

    Dictionary<SerialController, HardwareMenuDriverCell> cells = new Dictionary<SerialController, HardwareMenuDriverCell>();

    public void Configure()
    {
        foreach (HardwareMenuDriverCell cell in cells.Values)
        {
            Destroy(cell.gameObject);
        }
        cells.Clear();

        foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            AddCell(controller);
        }

        // The details panel opens on the default driver, so its cell starts selected.
        cells[SerialCommsManager.Instance.GetDefaultController()].SetSelected(true);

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
        if (baseEvent is UIEvent_ControllerCreated created)
        {
            AddCell(created.controller);
        }
        else if (baseEvent is UIEvent_ControllerDestroyed destroyed && cells.ContainsKey(destroyed.controller))
        {
            Destroy(cells[destroyed.controller].gameObject);
            cells.Remove(destroyed.controller);
        }
    }

    /// <summary>
    /// The template stays inactive: a cell is configured before it is shown, at its driver's index.
    /// </summary>
    private void AddCell(SerialController controller)
    {
        HardwareMenuDriverCell cell = Instantiate(driverCellTemplate, content);
        cell.Configure(controller);
        cell.transform.SetSiblingIndex(SerialCommsManager.Instance.GetAllControllers().IndexOf(controller));
        cell.gameObject.SetActive(true);
        cells[controller] = cell;
    }
}
