using BotTangoSerial;

/// <summary>
/// Connects a driver to a test board over TCP and waits until they are synced.
/// </summary>
public static class AnimationBoards
{
    public static TestBoard Synced(SerialController controller)
    {
        SerialControllerMetaData meta = SerialCommsManager.Instance.controllerMetaData[controller];
        meta.communicationType = SerialCommunicationType.NetworkedSockets;
        meta.networkPort = Studio.Tests.Serial.TestBoard.FreePort();
        SerialCommsManager.Instance.AttemptOpenSerialController(controller);
        TestBoard board = TestBoard.ConnectTcp(meta.networkPort);
        RunningStudio.Until(() => meta.Status == SerialControllerStatus.Connected);
        board.WaitFor(raw => raw.StartsWith("tSYN,"));
        return board;
    }
}
