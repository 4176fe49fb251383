/// <summary>
/// Two choices, Sampled (0) and Curves (1); a zero-initialized field holds Sampled.
/// </summary>
public enum NetworkedAnimationStrategy
{
    Sampled,
    Curves
}
