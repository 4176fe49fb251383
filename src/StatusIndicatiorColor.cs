/// <summary>
/// Three choices, Red, Yellow and Green, numbered 0 to 2 by default.
/// </summary>
public enum StatusIndicatiorColor
{
    Red, Yellow, Green,
}
