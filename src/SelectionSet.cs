using System;
using System.Collections.Generic;

/// <summary>
/// The selection of one kind of selectable. A selectable that is deregistered (it no longer
/// exists) leaves the selection.
/// </summary>
public class SelectionSet
{
    private List<ISelectable> currentSelection = new List<ISelectable>();
    private Dictionary<ISelectable, List<ISelectableView>> views = new Dictionary<ISelectable, List<ISelectableView>>();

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
        Select(new List<ISelectable> { selectable });
    }

    public void AddToSelection(ISelectable selectable)
    {
        if (!currentSelection.Contains(selectable))
        {
            Select(new List<ISelectable>(currentSelection) { selectable });
        }
    }

    public void RemoveFromSelection(ISelectable selectable)
    {
        RemoveFromSelection(new List<ISelectable> { selectable });
    }

    public void RemoveFromSelection(List<ISelectable> selectables)
    {
        Select(currentSelection.FindAll(s => !selectables.Contains(s)));
    }

    public bool itemIsSelected(ISelectable selectable)
    {
        return currentSelection.Contains(selectable);
    }

    /// <summary>
    /// The selected item when it is the only one, else null.
    /// </summary>
    public ISelectable GetSingleSelectedItemIfOnlySelected()
    {
        return currentSelection.Count == 1 ? currentSelection[0] : null;
    }

    public void RegisterSelectableView(ISelectable selectable, ISelectableView view)
    {
        if (!views.ContainsKey(selectable))
        {
            views[selectable] = new List<ISelectableView>();
        }
        views[selectable].Add(view);
    }

    public void DeregisterSelectableView(ISelectable selectable, ISelectableView view)
    {
        if (views.ContainsKey(selectable))
        {
            views[selectable].Remove(view);
        }
    }

    /// <summary>
    /// Makes the selection and tells the views of the items that joined or left it.
    /// </summary>
    private void Select(List<ISelectable> selection)
    {
        List<ISelectable> previous = currentSelection;
        currentSelection = selection;
        foreach (KeyValuePair<ISelectable, List<ISelectableView>> pair in views)
        {
            bool selected = selection.Contains(pair.Key);
            if (selected != previous.Contains(pair.Key))
            {
                pair.Value.ForEach(v =>
                {
                    if (selected)
                    {
                        v.SetViewSelected();
                    }
                    else
                    {
                        v.SetViewUnselected();
                    }
                });
            }
        }
    }

    public void DeregisterSelectables(List<ISelectable> selectables)
    {
        RemoveFromSelection(selectables);
    }
}
