/// <summary>
/// Start and end frame accessors plus drag start and drag end notices for the two ends of a work
/// area.
/// </summary>
public interface IWorkAreaEndResponder
{
    int GetStartFrame();
    void SetStartFrame(int frame, int recordStartInitialDraggedFrame);
    int GetEndFrame();
    void SetEndFrame(int frame, int recordEndInitialDraggedFrame);
    void EndResponderStartDrag();
    void EndResponderEndDrag();
}
