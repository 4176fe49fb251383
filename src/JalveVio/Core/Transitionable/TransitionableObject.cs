using UnityEngine;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// A UI object with named states, one shown at a time: each state is a child object named after
    /// it.
    /// </summary>
    public class TransitionableObject : MonoBehaviour
    {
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
    }
}
