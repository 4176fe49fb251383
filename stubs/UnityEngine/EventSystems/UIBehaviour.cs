// Stand-in for the game engine's EventSystems.UIBehaviour: the base of UI scripts, told when its
// RectTransform changes size.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        internal void RunRectTransformDimensionsChange()
        {
            OnRectTransformDimensionsChange();
        }
    }
}
