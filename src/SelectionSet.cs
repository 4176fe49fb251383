using System.Collections.Generic;

/// <summary>
/// The selection of one kind of selectable. A selectable that is deregistered (it no longer
/// exists) leaves the selection.
/// </summary>
public class SelectionSet
{
    private List<ISelectable> currentSelection = new List<ISelectable>();

    public IReadOnlyList<ISelectable> CurrentSelection => currentSelection;

    public void SetSelection(List<ISelectable> selectables)
    {
        currentSelection = new List<ISelectable>(selectables);
    }

    public void RemoveFromSelection(List<ISelectable> selectables)
    {
        currentSelection.RemoveAll(selectables.Contains);
    }

    public void DeregisterSelectables(List<ISelectable> selectables)
    {
        RemoveFromSelection(selectables);
    }
}
