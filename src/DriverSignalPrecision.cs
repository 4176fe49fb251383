/// <summary>
/// Two choices, Default (0) and Float_32 (1); a zero-initialized field holds Default.
/// </summary>
public enum DriverSignalPrecision
{
    Default,
    Float_32
}
