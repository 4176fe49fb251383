/// <summary>
/// One line of the program's log, with its type.
/// </summary>
public class LogMessage
{
    public enum MessageType
    {
        Log,
        Error,
        Incoming,
        Outgoing,
        Warning,
    }

    public string message;
    public MessageType messageType;

    /// <summary>
    /// The type is found from how the line begins: "<<" a line read from a driver, ">>> " one sent
    /// to it, "ERR" an error, "WARN" a warning.
    /// </summary>
    public LogMessage(string message)
    {
        this.message = message;
        if (message.StartsWith("<<"))
        {
            messageType = MessageType.Incoming;
        }
        else if (message.StartsWith(">>> "))
        {
            messageType = MessageType.Outgoing;
        }
        else if (message.StartsWith("ERR"))
        {
            messageType = MessageType.Error;
        }
        else if (message.StartsWith("WARN"))
        {
            messageType = MessageType.Warning;
        }
        else
        {
            messageType = MessageType.Log;
        }
    }
}
