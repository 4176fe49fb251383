namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// A transitionable object that is shown and hidden: its "Show" and "Hide" states. Hiding also
    /// deactivates it, unless IgnoreNextSetInactive asked to keep it active once.
    /// </summary>
    public class TweenedTransitionableObject : TransitionableObject
    {
        private bool ignoreNextSetInactive;

        public void Show(bool animate = true)
        {
            gameObject.SetActive(true);
            TransitionTo("Show", animate);
        }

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
