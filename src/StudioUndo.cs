using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// The program's undo and redo stacks. Each change the user makes is registered as a command state
/// after it is done; undo reverts the last one and redo applies it again.
/// </summary>
public class StudioUndo : MonoBehaviour
{
    #region SingeltonPatter
    private static StudioUndo _instance;
    public static StudioUndo Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<StudioUndo>();
            }
            return _instance;
        }
    }
    #endregion

    private List<ICommandState> undoStack = new List<ICommandState>();
    private List<ICommandState> redoStack = new List<ICommandState>();

    /// <summary>
    /// While a collapse is open, registered states gather here and become one step when it ends.
    /// </summary>
    private List<ICommandState> collapsing;
    private string collapseName;

    public void BeginCommandCollapse(string name)
    {
        collapsing = new List<ICommandState>();
        collapseName = name;
    }

    public void EndCommandCollapse()
    {
        List<ICommandState> states = collapsing;
        collapsing = null;
        if (states.Count > 0)
        {
            RegisterCommandState(new MultipleCommandWrapper(states, collapseName));
        }
    }

    /// <summary>
    /// A state whose before and after are the same changed nothing, so it is not kept. A new change
    /// drops what could be redone.
    /// </summary>
    public void RegisterCommandState(ICommandState commandState)
    {
        if (commandState.IsEquivilent())
        {
            return;
        }
        if (collapsing != null)
        {
            collapsing.Add(commandState);
            return;
        }
        undoStack.Add(commandState);
        redoStack.Clear();
    }

    public void Undo()
    {
        if (undoStack.Count == 0)
        {
            return;
        }
        ICommandState commandState = undoStack[undoStack.Count - 1];
        undoStack.RemoveAt(undoStack.Count - 1);
        commandState.Revert();
        redoStack.Add(commandState);
        EventsManager.Instance.SendEvent(new UIEvent_UndoStackChanged(commandState, UIEvent_UndoStackChanged.StackChangeType.Revert));
    }

    public void Redo()
    {
        if (redoStack.Count == 0)
        {
            return;
        }
        ICommandState commandState = redoStack[redoStack.Count - 1];
        redoStack.RemoveAt(redoStack.Count - 1);
        commandState.Apply();
        undoStack.Add(commandState);
        EventsManager.Instance.SendEvent(new UIEvent_UndoStackChanged(commandState, UIEvent_UndoStackChanged.StackChangeType.Apply));
    }
}
