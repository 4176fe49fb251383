using UnityEngine;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Base of the program's menus. A menu is configured each time it is opened, which shows it.
    /// </summary>
    public class BaseMenu : MonoBehaviour
    {
        public virtual void Configure()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Called when the menu is destroyed; a menu that registered for events unregisters here.
        /// </summary>
        public virtual void OnDestroy()
        {
        }
    }
}
