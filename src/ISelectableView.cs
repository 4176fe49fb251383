/// <summary>
/// A view of a selectable, registered with its selection set, which tells it when its item is
/// selected or unselected.
/// </summary>
public interface ISelectableView
{
    void SetViewSelected();
    void SetViewUnselected();
}
