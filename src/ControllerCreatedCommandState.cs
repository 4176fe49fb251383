using BotTangoSerial;

/// <summary>
/// The creation of a hardware driver: undo deletes it, redo puts it back at its index in the list
/// of drivers, with its settings.
/// </summary>
public class ControllerCreatedCommandState : ICommandState
{
    private SerialController controller;
    private SerialControllerMetaData metaData;
    private int index;

    public ControllerCreatedCommandState(SerialController controller, int index)
    {
        this.controller = controller;
        this.index = index;
        metaData = SerialCommsManager.Instance.controllerMetaData[controller];
    }

    public void Apply()
    {
        SerialCommsManager.Instance.RestoreController(controller, metaData, index);
    }

    public void Revert()
    {
        SerialCommsManager.Instance.DeleteController(controller);
    }

    public bool IsEquivilent()
    {
        return false;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Driver;
    }

    public string GetName()
    {
        return "Create Hardware Driver";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
