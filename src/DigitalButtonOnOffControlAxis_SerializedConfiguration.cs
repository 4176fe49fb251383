/// <summary>
/// Holds the digital on/off axis settings: hold or toggle mode, and whether hold mode inverts the
/// button. Clone copies both fields. The axis reports one binding, with an empty description.
/// </summary>
public class DigitalButtonOnOffControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration {
    public enum ControlType { Hold, Toggle }
    public ControlType controlType;
    public bool inverted;

    public ILiveControlAxisSerializedConfiguration Clone() {
        DigitalButtonOnOffControlAxis_SerializedConfiguration clone = new DigitalButtonOnOffControlAxis_SerializedConfiguration();
        clone.controlType = controlType;
        clone.inverted = inverted;
        return clone;
    }

    public int GetNumberOfDisconnectedBindings() {
        return 1;
    }

    public string GetBindingDescription(int binding) {
        return "";
    }
}
