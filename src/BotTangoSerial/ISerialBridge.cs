namespace BotTangoSerial
{
    /// <summary>
    /// Link used by the controller loop; Read returns null when nothing was read.
    /// </summary>
    public interface ISerialBridge
    {
        void ClearIncomingBuffer();
        string Read();
        /// <summary>
        /// The loop passes true for retries, handshakes and time syncs.
        /// </summary>
        void SendCommand(Command command, bool safe);
        void ClosePort();
        string PortName { get; }
        bool IsOpen { get; }
        bool CanBeginHandshake(); //connections made asynchronously might not be ready to handshake from the moment they're opened
    }
}
