/*
 * Shows the driver log as a scrolling list of cells cloned from a template. Configure builds cells
 * for at most the last 250 stored messages and then registers for events, so each
 * UIEvent_LogUpdated adds one cell. lockToBottom keeps the view pinned to the newest entry; it is
 * cleared when the user scrolls up and set again on reaching the bottom. SaveLog writes every
 * stored message to a file the user picks, not only the displayed ones.
 */
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Utility;
using System.IO;
using JalveVio.Core.Platform;

public class HardwareLogMenu : MonoBehaviour, IEventResponder
{
    [SerializeField] HardwareLogCell driverLogCellTemplate;
    [SerializeField] ScrollRect scrollRect;
    [SerializeField] GameObject truncatedMessage;

    bool lockToBottom = false;

    public void Configure()
    {
        // Instantiate copies the template's active state, so the template is switched on while
        // cloning and off afterwards to keep the hidden template out of the list.
        driverLogCellTemplate.gameObject.SetActive(true);

        int startIndex = 0;
        if (LogManager.Instance.logMessages.Count > 250)
        {
            // Example: with 300 messages, display starts at index 50, so 250 cells are built and
            // the truncated notice is shown.
            startIndex = LogManager.Instance.logMessages.Count - 250;
            truncatedMessage.SetActive(true);
        }
        else
        {
            truncatedMessage.SetActive(false);
        }

        for (int i = startIndex; i < LogManager.Instance.logMessages.Count; i++)
        {
            AddCell(LogManager.Instance.logMessages[i]);
        }

        driverLogCellTemplate.gameObject.SetActive(false);

        EventsManager.Instance.RegisterResponder(this, true);

        // A normalized y of 0 is the bottom of a ScrollRect.
        scrollRect.normalizedPosition = new Vector2(0, 0);
        lockToBottom = true;
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_LogUpdated logUpdatedEvent)
        {
            driverLogCellTemplate.gameObject.SetActive(true);
            AddCell(logUpdatedEvent.newMessage);
            driverLogCellTemplate.gameObject.SetActive(false);
        }
    }

    public void ChangeLock(bool locked)
    {
        lockToBottom = locked;
    }

    public void SaveLog()
    {
        List<LogMessage> messagesToSave = new List<LogMessage>();
        // Copies the list before the blocking file dialog opens.
        messagesToSave.AddRange(LogManager.Instance.logMessages);

        string save_path = string.Empty;

        //user selects file name and location, or cancels out.
        EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerOpened());
        save_path = Crosstales.FB.FileBrowser.Instance.SaveFile("BottangoDriverLog", "txt");
        DelayedCallManager.Instance.NextFrameCall(() => {
            // The closed event is sent on the next frame.
            EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerClosed());
        });

        // An empty path means the user cancelled the dialog.
        if (save_path != string.Empty)
        {
            //the the writer
            StreamWriter writer = new StreamWriter(save_path, false);
            string fileToWrite = string.Empty;
            foreach (LogMessage message in messagesToSave)
            {
                fileToWrite += message.message;
                fileToWrite += "\r\n";
            }

            // Each message ends with CRLF, and WriteLine adds one more line break at the end.
            writer.WriteLine(fileToWrite);
            writer.Close();
        }
    }

    public void LateUpdate()
    {
        // Runs after layout each frame so newly added cells do not push the view off the bottom
        // while locked.
        if (lockToBottom && scrollRect.normalizedPosition.y > 0)
        {
            scrollRect.normalizedPosition = new Vector2(0, 0);
        }
    }

    public void AddCell(LogMessage message)
    {
        HardwareLogCell newLogCell = Instantiate(driverLogCellTemplate, driverLogCellTemplate.transform.parent);
        newLogCell.Configure(message);
    }

    /// <summary>
    /// Sets the lock only when the user has scrolled to the very bottom; any position above it
    /// releases the lock.
    /// </summary>
    public void OnScroll()
    {
        if (scrollRect.normalizedPosition.y <= 0)
        {
            lockToBottom = true;
        }
        else
        {
            lockToBottom = false;
        }
    }
}
