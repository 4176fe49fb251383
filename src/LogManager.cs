using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Keeps every message of the program's log, in the order they were logged, and tells of each.
/// </summary>
public class LogManager : MonoBehaviour
{
    #region SingeltonPatter
    private static LogManager _instance;
    public static LogManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<LogManager>();
            }
            return _instance;
        }
    }
    #endregion

    public List<LogMessage> logMessages = new List<LogMessage>();

    /// <summary>
    /// Called on the main thread only; serial threads queue their lines to it.
    /// </summary>
    public void Log(string message)
    {
        LogMessage logMessage = new LogMessage(message);
        logMessages.Add(logMessage);
        Debug.Log(message);
        EventsManager.Instance.SendEvent(new UIEvent_LogUpdated(logMessage));
    }
}
