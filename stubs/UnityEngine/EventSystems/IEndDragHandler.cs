// Stand-in for the game engine's EventSystems.IEndDragHandler, which the event system calls on the
// object under the pointer.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
