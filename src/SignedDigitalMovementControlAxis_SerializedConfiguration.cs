/// <summary>
/// Serialized settings for movement from a signed digital control (-1, 0 or 1, as a d-pad axis).
/// </summary>
public class SignedDigitalMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        ReturnToNeutral,
        Incremental
    }

    public ControlType controlType;
    public float min;
    public float max;
    public float neutral;
    public float speed;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        return (ILiveControlAxisSerializedConfiguration)MemberwiseClone();
    }

    public int GetNumberOfDisconnectedBindings()
    {
        return 1;
    }

    public string GetBindingDescription(int binding)
    {
        return "";
    }
}
