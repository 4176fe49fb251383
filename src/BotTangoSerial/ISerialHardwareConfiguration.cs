/*
 * Describes one hardware setup and builds the commands that register and deregister it with a
 * given controller.
 */
namespace BotTangoSerial
{
    public interface ISerialHardwareConfiguration
    {
        Command GetRegisterCommand(SerialController controller);
        Command GetDeregisterCommand(SerialController controller);
        string GetDescription();
        string GetIdentifier();
    }
}
