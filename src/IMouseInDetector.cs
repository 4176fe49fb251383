/// <summary>
/// A single query reporting whether the mouse is inside the implementer.
/// </summary>
public interface IMouseInDetector
{
    public bool MouseIn();
}
