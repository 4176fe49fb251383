using System.Collections.Generic;

/// <summary>
/// Several command states undone and redone as one: applied in order, reverted in reverse order.
/// </summary>
public class MultipleCommandWrapper : ICommandState
{
    private List<ICommandState> commandStates;
    private string name;

    public MultipleCommandWrapper(List<ICommandState> commandStates, string name)
    {
        this.commandStates = commandStates;
        this.name = name;
    }

    public void Apply()
    {
        foreach (ICommandState commandState in commandStates)
        {
            commandState.Apply();
        }
    }

    public void Revert()
    {
        for (int i = commandStates.Count - 1; i >= 0; i--)
        {
            commandStates[i].Revert();
        }
    }

    public bool IsEquivilent()
    {
        return commandStates.TrueForAll(c => c.IsEquivilent());
    }

    /// <summary>
    /// The wrapped states share one domain; the first one's is taken.
    /// </summary>
    public CommandStateDomain GetDomain()
    {
        return commandStates.Count > 0 ? commandStates[0].GetDomain() : CommandStateDomain.Any;
    }

    public string GetName()
    {
        return name;
    }

    public bool EffectsSaveState()
    {
        return commandStates.Exists(c => c.EffectsSaveState());
    }
}
