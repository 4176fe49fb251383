/// <summary>
/// How many dimensions a pose blend mixes its poses over.
/// </summary>
public enum BlendDimensions
{
    One,
    Two
}
