/*
 * Makes the renaming of a hardware driver undoable: it keeps both names and writes one or the
 * other into the serial manager's metadata entry for the controller.
 */
using BotTangoSerial;

/// <summary>
/// The renaming of a hardware driver: undo gives it its old name back, redo the new one.
/// </summary>
public class SerialControllerNameChangedCommandState : ICommandState
{
    public SerialController controller;
    public string oldName;
    public string newName;

    public SerialControllerNameChangedCommandState(SerialController controller, string oldName, string newName)
    {
        this.controller = controller;
        this.oldName = oldName;
        this.newName = newName;
    }

    public void Apply()
    {
        // The name is written into the manager's metadata for this controller, not onto the
        // controller object.
        SerialCommsManager.Instance.controllerMetaData[controller].Name = newName;
    }

    public void Revert()
    {
        SerialCommsManager.Instance.controllerMetaData[controller].Name = oldName;
    }

    public bool IsEquivilent()
    {
        // Equal names mean the rename changed nothing, so StudioUndo drops the state instead of
        // keeping it.
        return oldName == newName;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Driver;
    }

    public string GetName()
    {
        return "Rename Hardware Driver";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
