/// <summary>
/// Each command state belongs to one domain; Any is only used for lookup.
/// </summary>
public enum CommandStateDomain
{
    Configure,
    Animate,
    Driver,
    Media,
    Any, //used for resolving commands
}
