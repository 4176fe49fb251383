// Stand-in for the game engine's EventSystems.PointerEventData: a pointer event, with where the
// pointer is on the screen.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }
}
