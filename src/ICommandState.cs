/// <summary>
/// A reversible state change with Apply and Revert, tagged with a domain and a name.
/// </summary>
public interface ICommandState
{
    void Apply();
    void Revert();
    bool IsEquivilent();
    CommandStateDomain GetDomain();
    string GetName();
    bool EffectsSaveState();
}
