/*
 * A background thread reads the stream and splits it into lines. It checks each line's trailing
 * checksum, and either replies HASH_FAIL or queues the line in Received and writes the replies
 * from Answer. Tests then consume Received through WaitFor. A board is made by ConnectTcp, over a
 * local socket, or by OpenDevice, on a device path such as the board end that PseudoTerminals
 * links. Dispose closes whatever owns the stream, which ends the reader. The reader thread and the
 * test both write, and share one lock on the stream to do it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Plays the driver board's side of the serial protocol (README) for a test over a stream: it checks
/// each line, keeps what it took, and answers through Answer.
/// </summary>
public sealed class TestBoard : IDisposable
{
    /// <summary>
    /// Holds the lines that passed the checksum, without their ",h" suffix, in arrival order.
    /// WaitFor takes lines out of it, while enumerating it directly reads them without removing
    /// any.
    /// </summary>
    public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
    /// <summary>
    /// Maps each accepted line to the lines sent back, in order; an empty array sends nothing.
    /// </summary>
    public readonly Func<string, string[]> Answer;
    /// <summary>
    /// Counts how many further valid lines to reject with HASH_FAIL. Each rejection lowers it by
    /// one, and a value of zero or below rejects nothing.
    /// </summary>
    public int FailChecks;

    private readonly Stream stream;
    /// <summary>
    /// The object whose Dispose closes the stream: the TcpClient, or the FileStream itself.
    /// </summary>
    private readonly IDisposable owner;

    private TestBoard(Stream stream, IDisposable owner, Func<string, string[]> answer)
    {
        this.stream = stream;
        this.owner = owner;
        // Without an answer, the board acts as Standard with version 0.5.3a and accepting set.
        Answer = answer ?? (raw => Standard(raw, "0.5.3a", true));
        // Reading starts at once, so the board answers from construction on; as a background
        // thread it does not keep the process alive.
        new Thread(ReadLoop) { IsBackground = true }.Start();
    }

    public static TestBoard ConnectTcp(int port, Func<string, string[]> answer = null)
    {
        var timer = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                // A refused connection is retried every 20 ms while under 5000 ms have passed.
                // After that the filter no longer matches and the SocketException reaches the
                // caller.
                var client = new TcpClient("127.0.0.1", port);
                return new TestBoard(client.GetStream(), client, answer);
            }
            catch (SocketException) when (timer.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
        }
    }

    public static TestBoard OpenDevice(string path)
    {
        // A buffer size of 1 leaves the FileStream effectively unbuffered, so each reply reaches
        // the device at once.
        var file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        return new TestBoard(file, file, null);
    }

    /// <summary>
    /// A pair of joined pseudo-terminals: the program opens the first, the board the second.
    /// </summary>
    public static Process PseudoTerminals(out string appPort, out string boardPath)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        // socat joins two raw pseudo-terminals with echo off, and places links to them named app
        // and dev in a fresh temporary folder.
        var socat = Process.Start("socat", $"pty,raw,echo=0,link={folder}/app pty,raw,echo=0,link={folder}/dev");
        // The links exist only once socat has set them up, so both are waited for before use.
        RunningStudio.Until(() => File.Exists($"{folder}/app") && File.Exists($"{folder}/dev"));
        // The program gets the resolved device path behind the app link, while the board opens the
        // dev link as it is.
        appPort = new FileInfo($"{folder}/app").ResolveLinkTarget(true).FullName;
        boardPath = $"{folder}/dev";
        return socat;
    }

    /// <summary>
    /// A board of the given version: the handshake reply and OK to the request, OK to the rest.
    /// </summary>
    public static string[] Standard(string raw, string version, bool accepting)
    {
        if (raw.StartsWith("hRQ,"))
        {
            // The reply echoes everything after "hRQ,". For example, "hRQ,42" with version 0.5.3a
            // and accepting set sends "btngoHSK,0.5.3a,1,42" and then OK.
            return new[] { $"btngoHSK,{version},{(accepting ? 1 : 0)},{raw.Substring(4)}", "OK" };
        }
        return new[] { "OK" };
    }

    public void Send(string line)
    {
        // Lines go out as ASCII ending in a newline, with no checksum appended.
        byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
        // The reader thread sends replies through here while the test may send too; the lock keeps
        // two lines from interleaving on the stream.
        lock (stream)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }

    /// <summary>
    /// Waits for the next taken line that matches, dropping the ones before it.
    /// </summary>
    public string WaitFor(Func<string, bool> match, int milliseconds = 8000)
    {
        var timer = Stopwatch.StartNew();
        // The timeout is recomputed on each pass from the time left. Math.Max keeps it at zero or
        // above, since TryTake treats -1 as waiting forever and throws on other negatives. Lines
        // that don't match are taken and lost.
        while (Received.TryTake(out string raw, Math.Max(0, milliseconds - (int)timer.ElapsedMilliseconds)))
        {
            if (match(raw))
            {
                return raw;
            }
        }
        throw new TimeoutException("board did not get the expected line");
    }

    private void ReadLoop()
    {
        var line = new StringBuilder();
        var buffer = new byte[256];
        try
        {
            int read;
            // The loop ends when Read returns 0 or throws, as when Dispose closes the stream; the
            // catch below then lets the thread end quietly.
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, read))
                {
                    if (c != '\n')
                    {
                        // A line may span several reads, so characters gather in the builder until
                        // a newline arrives.
                        line.Append(c);
                        continue;
                    }
                    // A carriage return before the newline is dropped, so CRLF and LF lines read
                    // the same; blank lines are skipped.
                    string text = line.ToString().TrimEnd('\r');
                    line.Clear();
                    if (text.Length > 0)
                    {
                        Take(text);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void Take(string text)
    {
        // Splitting at the last ",h" means a body that itself contains ",h" is still checked
        // against the final suffix.
        int check = text.LastIndexOf(",h", StringComparison.Ordinal);
        string raw = check < 0 ? text : text.Substring(0, check);
        // The suffix must be the decimal sum of the body's UTF-8 bytes: "OK" sums to 79 + 75 =
        // 154, so "OK,h154" passes. FailChecks is only lowered for lines that pass both earlier
        // tests. With it at 2, the next two valid lines are rejected and the third goes through.
        if (check < 0 || text.Substring(check + 2) != Encoding.UTF8.GetBytes(raw).Sum(b => b).ToString() || FailChecks-- > 0)
        {
            Send("HASH_FAIL");
            return;
        }
        // The line is queued before its replies are sent, so a test waiting for it may go on while
        // the answers are still being written.
        Received.Add(raw);
        foreach (string reply in Answer(raw))
        {
            Send(reply);
        }
    }

    public void Dispose()
    {
        owner.Dispose();
    }
}
