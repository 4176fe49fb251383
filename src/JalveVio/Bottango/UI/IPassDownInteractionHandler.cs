using UnityEngine.EventSystems;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Takes the pointer interactions that a view on top of it did not use.
    /// </summary>
    public interface IPassDownInteractionHandler
    {
        void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData);
    }
}
