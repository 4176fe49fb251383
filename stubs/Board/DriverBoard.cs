// Stand-in for the driver board: the microcontroller that the serial library drives. This is the
// board's side of the serial protocol (README, "The serial protocol, board side"): it answers each
// line from what the line says and from the effectors it has registered.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// The board's state (the identifiers of its registered effectors) and its answer to each line.
/// </summary>
public class DriverBoard
{
    /// <summary>
    /// How many of the next lines are answered HASH_FAIL whatever their check field.
    /// </summary>
    public int FailHashCount;

    private readonly HashSet<string> effectors = new HashSet<string>();
    private readonly string version;
    private readonly bool acceptingCommands;
    private readonly bool silent;

    public DriverBoard(string version, bool acceptingCommands, bool silent)
    {
        this.version = version;
        this.acceptingCommands = acceptingCommands;
        this.silent = silent;
    }

    /// <summary>
    /// The lines the board sends back for one line it got; none for an empty line or a silent board.
    /// </summary>
    public List<string> Answer(string line)
    {
        var replies = new List<string>();
        if (silent || line.Length == 0)
        {
            return replies;
        }
        int check = line.LastIndexOf(",h");
        if (FailHashCount > 0 || check < 0 || line.Substring(check + 2) != ByteSum(line.Substring(0, check)))
        {
            if (FailHashCount > 0)
            {
                FailHashCount--;
            }
            replies.Add("HASH_FAIL");
            return replies;
        }
        var fields = line.Substring(0, check).Split(',');
        switch (fields[0])
        {
            case "hRQ":
                replies.Add("btngoHSK," + version + "," + (acceptingCommands ? "1" : "0") + "," + Field(fields, 1));
                replies.Add("OK");
                break;
            case "rSVPin":
            case "rSTPin":
            case "rSTDir":
            case "rMTR":
            case "rECC":
            case "rECOnOff":
            case "rECTrig":
            case "rECColor":
                replies.Add(effectors.Add(Field(fields, 1)) ? "OK" : "errServoCollision");
                break;
            case "rSVI2C":
            case "rSTi2c":
                // Field 1 is the i2c address, which the motors on one i2c board share; the pin names the motor.
                replies.Add(effectors.Add(Field(fields, 2)) ? "OK" : "errServoCollision");
                break;
            case "sC":
            case "sCI":
            case "sCO":
            case "sCT":
            case "sCC":
            case "sCCI":
            case "sycM":
            case "xUC":
            case "xUE":
                if (!effectors.Contains(Field(fields, 1)))
                {
                    replies.Add("errNoServoOnPin");
                    break;
                }
                if (fields[0] == "xUE")
                {
                    effectors.Remove(fields[1]);
                }
                replies.Add("OK");
                break;
            case "xE":
                effectors.Clear();
                replies.Add("OK");
                break;
            case "xC":
            case "tSYN":
                replies.Add("OK");
                break;
            default:
                replies.Add("errUnknownCommand");
                break;
        }
        return replies;
    }

    /// <summary>
    /// A reset: the board forgets its effectors and says BOOT.
    /// </summary>
    public string Boot()
    {
        effectors.Clear();
        return "BOOT";
    }

    private static string ByteSum(string raw)
    {
        int sum = 0;
        foreach (byte b in Encoding.UTF8.GetBytes(raw))
        {
            sum += b;
        }
        return sum.ToString(CultureInfo.InvariantCulture);
    }

    private static string Field(string[] fields, int index)
    {
        return index < fields.Length ? fields[index] : string.Empty;
    }
}
