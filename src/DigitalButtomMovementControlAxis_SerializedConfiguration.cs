/// <summary>
/// Holds the digital button movement axis settings: the mode, the position range and neutral point,
/// and the speed as a percent of the driver's full-range rate. The two two-button modes report two
/// bindings, labelled "Btn 1" and "Btn 2". The single-button mode reports one binding with an empty
/// label. Clone copies every field.
/// </summary>
public class DigitalButtomMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration {
    public enum ControlType { SingleButtonReturnToNeutral, TwoButtonReturnToNeutral, TwoButtonIncremental }
    public ControlType controlType;
    public float min;
	public float max;
    public float neutral;
    public float speed;

    public ILiveControlAxisSerializedConfiguration Clone() {
        DigitalButtomMovementControlAxis_SerializedConfiguration clone = new DigitalButtomMovementControlAxis_SerializedConfiguration();
        clone.controlType = controlType;
        clone.min = min;
        clone.max = max;
        clone.neutral = neutral;
        clone.speed = speed;
        return clone;
    }

    public int GetNumberOfDisconnectedBindings() {
        if (controlType == ControlType.TwoButtonIncremental || controlType == ControlType.TwoButtonReturnToNeutral)
            return 2;
        return 1;
    }

    public string GetBindingDescription(int binding) {
        if (GetNumberOfDisconnectedBindings() == 1)
            return "";
        if (binding == 0)
            return "Btn 1";
        return "Btn 2";
    }
}
