// Stand-in for the game engine's EventSystems.BaseEventData: the data an event of the event system
// carries.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
