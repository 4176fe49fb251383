/// <summary>
/// Shared definitions for live input.
/// </summary>
public static class LiveInputUtilities
{
    /// <summary>
    /// The kind of value a control gives.
    /// </summary>
    public enum ControlValueType
    {
        Invalid,
        Analog,
        SignedAnalog,
        Digital,
        SignedDigital,
        Audio
    }
}
