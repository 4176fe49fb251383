// Stand-in for the game engine's EventSystems.IPointerUpHandler, which the event system calls on the
// object that took the press when the pointer is released.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
