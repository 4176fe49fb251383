// Stand-in for the game engine's EventSystems.IDragHandler, which the event system calls on the
// object under the pointer.
namespace UnityEngine.EventSystems
{
    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
