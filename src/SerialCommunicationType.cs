/// <summary>
/// Two choices, Serial (0) and NetworkedSockets (1); a zero-initialized field holds Serial.
/// </summary>
public enum SerialCommunicationType
{
    Serial,
    NetworkedSockets
}
