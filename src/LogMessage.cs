/// <summary>
/// One line of the program's log.
/// </summary>
public class LogMessage
{
    public string message;

    public LogMessage(string message)
    {
        this.message = message;
    }
}
