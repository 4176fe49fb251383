using UnityEngine;
using UnityEngine.EventSystems;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Selects the items inside a box dragged out with the pointer, from the interactions that the
    /// views on top pass down to it.
    /// </summary>
    public class UIBoxSelection : MonoBehaviour, IPassDownInteractionHandler
    {
        // Drawing and applying the box is not built yet; the interactions passed down end here.
        public void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData)
        {
        }
    }
}
