namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// A transitionable object that tweens between its "Show" and "Hide" states.
    /// </summary>
    public class TweenedTransitionableObject : TransitionableObject
    {
    }
}
