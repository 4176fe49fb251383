namespace JalveVio.Core.Events
{
    /// <summary>
    /// Receives every event sent while it is registered with the EventsManager.
    /// </summary>
    public interface IEventResponder
    {
        void HandleEvent(BaseEvent baseEvent);
    }
}
