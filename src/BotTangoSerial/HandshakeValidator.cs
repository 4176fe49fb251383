using System.Globalization;

namespace BotTangoSerial
{
    /// <summary>
    /// Reads the device's handshake reply, "btngoHSK,&lt;version&gt;,&lt;1 or 0: accepting
    /// commands&gt;,&lt;code&gt;", and checks it against the request's code and the expected version.
    /// </summary>
    public class HandshakeValidator
    {
        public class HandshakeResult
        {
            /// <summary>
            /// True only for a reply to this request; the other fields are set only then.
            /// </summary>
            public bool complete;
            public bool versionMatch;
            public bool acceptingCommands;
            public string version;
        }

        /// <summary>
        /// A null, empty or other line, or a reply carrying another code, gives an incomplete
        /// result.
        /// </summary>
        public HandshakeResult Validate(string response, string versionNumber, int randNumber)
        {
            var result = new HandshakeResult();
            string[] fields = response?.Split(',');
            if (fields == null || fields.Length != 4 || fields[0] != Command.HANDSHAKE ||
                fields[3] != randNumber.ToString(CultureInfo.InvariantCulture))
            {
                return result;
            }
            result.complete = true;
            result.version = fields[1];
            result.versionMatch = fields[1] == versionNumber;
            result.acceptingCommands = fields[2] == "1";
            return result;
        }
    }
}
