/// <summary>
/// Three choices, Dope, Graph and Simulate, numbered 0 to 2 by default.
/// </summary>
public enum ActiveAnimationView
{ 
    Dope,
    Graph,
    Simulate
}
