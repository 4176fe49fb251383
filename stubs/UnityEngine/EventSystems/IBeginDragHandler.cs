// Stand-in for the game engine's EventSystems.IBeginDragHandler, which the event system calls on the
// object under the pointer.
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
