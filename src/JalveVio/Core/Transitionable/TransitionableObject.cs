using UnityEngine;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// A UI object with named states, one shown at a time: each state is a child object named after
    /// it. Shown and hidden objects have "Show" and "Hide" states.
    /// </summary>
    public class TransitionableObject : MonoBehaviour
    {
        private bool ignoreNextSetInactive;

        /// <summary>
        /// Shows the child named after the state and hides the others. This object changes at once;
        /// animate is for objects that tween between their states.
        /// </summary>
        public void TransitionTo(string state, bool animate = true)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(child.name == state);
            }
        }

        public void Show(bool animate = true)
        {
            gameObject.SetActive(true);
            TransitionTo("Show", animate);
        }

        /// <summary>
        /// Hiding also deactivates the object, unless IgnoreNextSetInactive asked to keep it active
        /// once.
        /// </summary>
        public void Hide(bool animate = true)
        {
            TransitionTo("Hide", animate);
            if (!ignoreNextSetInactive)
            {
                gameObject.SetActive(false);
            }
            ignoreNextSetInactive = false;
        }

        public void IgnoreNextSetInactive()
        {
            ignoreNextSetInactive = true;
        }
    }
}
