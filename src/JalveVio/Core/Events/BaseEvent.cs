namespace JalveVio.Core.Events
{
    /// <summary>
    /// Base of every event sent through the EventsManager.
    /// </summary>
    public class BaseEvent
    {
    }
}
