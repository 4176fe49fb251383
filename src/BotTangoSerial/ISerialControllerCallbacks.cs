/*
 * Receives a controller run's outcomes: the handshake result with the device's driver version,
 * errors flagged fatal or not, the stop notice with its port name, and motor positions.
 */
namespace BotTangoSerial
{
    public interface ISerialControllerCallbacks
    {
        void OnHandshakeSuccessful(SerialController source, string driverVersion);
        void OnHandshakeWrongVersion(SerialController source, string driverVersion);
        void OnHandshakeListenOnly(SerialController source, string driverVersion);
        void OnError(SerialController source, System.Exception error, bool isFatal);

        void OnControllerStopped(SerialController source, string portName);

        void OnMotorPositionReported(SerialController source, float position);
    }
}
