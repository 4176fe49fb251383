/// <summary>
/// Serialized settings for stick-driven movement.
/// </summary>
public class StickMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        Absolute,
        Incremental
    }

    public ControlType controlType;
    public bool inverted;
    public float minRange;
    public float maxRange;
    /// <summary>
    /// Stick readings nearer the centre than this count as centred.
    /// </summary>
    public float deadZone;
    public float speed;
    public float smoothingMaster;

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
