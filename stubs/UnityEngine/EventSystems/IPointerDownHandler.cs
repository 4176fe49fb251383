// Stand-in for the game engine's EventSystems.IPointerDownHandler, which the event system calls on the
// object under the pointer.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
