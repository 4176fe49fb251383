/*
 * Holds which of four editor modes is current and exposes it through a lazily found singleton. It
 * registers with EventsManager in Start and unregisters in OnDestroy. Between these, HandleEvent
 * sets the mode from the four set-mode UI events.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Keeps the program's current mode (animate, configure, hardware, media), set by the mode events.
/// </summary>
public class EventsDispatcherManager : MonoBehaviour, IEventResponder
{
    public enum Mode
    {
        Animate,
        Configure,
        Hardware,
        Media
    }

    #region SingeltonPatter
    private static EventsDispatcherManager _instance;
    public static EventsDispatcherManager Instance
    {
        get
        {
            // The first access searches the scene. If no manager exists, null is returned and the
            // search repeats on the next access.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<EventsDispatcherManager>();
            }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// Until a set-mode event arrives, the mode is Animate.
    /// </summary>
    private Mode currentMode = Mode.Animate;

    void Start()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    void OnDestroy()
    {
        // EventsManager may already be gone when this is destroyed, so unregistering is skipped
        // then.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public Mode GetCurrentMode()
    {
        return currentMode;
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Any other event leaves the mode unchanged.
        switch (baseEvent)
        {
            case UIEvent_SetModeAnimate _:
                currentMode = Mode.Animate;
                break;
            case UIEvent_SetModeConfigure _:
                currentMode = Mode.Configure;
                break;
            case UIEvent_SetModeHardware _:
                currentMode = Mode.Hardware;
                break;
            case UIEvent_SetModeMedia _:
                currentMode = Mode.Media;
                break;
        }
    }
}
