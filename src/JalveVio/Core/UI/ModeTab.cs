using UnityEngine;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// A tab that switches a menu to one of its modes; its highlight shows whether its mode is the
    /// active one.
    /// </summary>
    public class ModeTab : MonoBehaviour
    {
        [SerializeField] GameObject activeHighlight;

        public void SetActive(bool active)
        {
            activeHighlight.SetActive(active);
        }
    }
}
