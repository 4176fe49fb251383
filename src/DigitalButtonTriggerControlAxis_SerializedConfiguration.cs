/// <summary>
/// Holds the digital trigger axis setting, which says whether a press, a release or both fire.
/// Clone copies it. The axis reports one binding, with an empty description.
/// </summary>
public class DigitalButtonTriggerControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration {
    public enum ControlType { FireOnPress, FireOnRelease, FireOnBoth }
    public ControlType controlType;

    public ILiveControlAxisSerializedConfiguration Clone() {
        DigitalButtonTriggerControlAxis_SerializedConfiguration clone = new DigitalButtonTriggerControlAxis_SerializedConfiguration();
        clone.controlType = controlType;
        return clone;
    }

    public int GetNumberOfDisconnectedBindings() {
        return 1;
    }

    public string GetBindingDescription(int binding) {
        return "";
    }
}
