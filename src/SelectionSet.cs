using System;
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

    /// <summary>
    /// While set, the user is asked to pick one of indicated; the pick goes to onIndicatedSelect
    /// instead of the selection.
    /// </summary>
    private List<ISelectable> indicated;
    private Action<ISelectable> onIndicatedSelect;

    public void BeginIndication(List<ISelectable> selectables, Action<ISelectable> onSelect)
    {
        indicated = selectables;
        onIndicatedSelect = onSelect;
    }

    public void CancelIndication()
    {
        indicated = null;
        onIndicatedSelect = null;
    }

    /// <summary>
    /// Selects the item alone; during an indication, picking an indicated item ends it and hands
    /// the item on, and other items are ignored.
    /// </summary>
    public void SetSelection(ISelectable selectable)
    {
        if (indicated != null)
        {
            if (indicated.Contains(selectable))
            {
                Action<ISelectable> onSelect = onIndicatedSelect;
                CancelIndication();
                onSelect(selectable);
            }
            return;
        }
        currentSelection = new List<ISelectable> { selectable };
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
