/// <summary>
/// Two choices, Default_16 (0) and Int_32 (1); a zero-initialized field holds Default_16.
/// </summary>
public enum MaxMotorSignalRange
{
    Default_16,
    Int_32
}
