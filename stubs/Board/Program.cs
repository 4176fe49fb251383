// Stand-in for the driver board: the microcontroller that the serial library drives. A console
// program that joins the program's networked driver over TCP or opens a serial device (such as one
// end of a socat pseudo-terminal pair), answers each line it gets, and prints every line both ways.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Reads the switches, keeps the link to the program open and reads the board's own console.
/// </summary>
public static class Program
{
    private const string Usage = "usage: Board (--tcp PORT | --serial PATH) [--version V] [--listen-only] [--silent] [--fail-hash N]";
    private static readonly object gate = new object();
    private static DriverBoard board;
    private static Stream link;

    public static int Main(string[] args)
    {
        int tcpPort = 0;
        string serialPath = null;
        string version = "0.5.3a";
        bool listenOnly = false;
        bool silent = false;
        int failHash = 0;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--tcp": tcpPort = int.Parse(args[++i]); break;
                case "--serial": serialPath = args[++i]; break;
                case "--version": version = args[++i]; break;
                case "--listen-only": listenOnly = true; break;
                case "--silent": silent = true; break;
                case "--fail-hash": failHash = int.Parse(args[++i]); break;
                default: Console.WriteLine(Usage); return 1;
            }
        }
        if ((tcpPort == 0) == (serialPath == null))
        {
            Console.WriteLine(Usage);
            return 1;
        }
        board = new DriverBoard(version, !listenOnly, silent) { FailHashCount = failHash };
        new Thread(ReadConsole) { IsBackground = true }.Start();
        while (true)
        {
            var stream = Open(tcpPort, serialPath);
            Console.WriteLine("link open: " + (serialPath ?? "127.0.0.1:" + tcpPort));
            lock (gate)
            {
                link = stream;
            }
            try
            {
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("<< " + line);
                    lock (gate)
                    {
                        foreach (var reply in board.Answer(line))
                        {
                            Send(reply);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (gate)
            {
                link = null;
            }
            stream.Dispose();
            Console.WriteLine("link closed");
        }
    }

    /// <summary>
    /// Tries until the link opens: the networked driver may not be listening yet, the device may not be there yet.
    /// </summary>
    private static Stream Open(int tcpPort, string serialPath)
    {
        while (true)
        {
            try
            {
                if (serialPath != null)
                {
                    return new FileStream(serialPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                }
                var client = new TcpClient();
                client.Connect("127.0.0.1", tcpPort);
                return client.GetStream();
            }
            catch (Exception ex) when (ex is SocketException || ex is IOException)
            {
                Thread.Sleep(500);
            }
        }
    }

    /// <summary>
    /// Writes one line to the program; called under the gate.
    /// </summary>
    private static void Send(string line)
    {
        if (link == null)
        {
            return;
        }
        Console.WriteLine(">> " + line);
        try
        {
            var bytes = Encoding.UTF8.GetBytes(line + "\n");
            link.Write(bytes, 0, bytes.Length);
            link.Flush();
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// The board's own console: "boot" resets it, "failhash N" fails the checks of the next N lines, "quit" ends it.
    /// </summary>
    private static void ReadConsole()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ');
            lock (gate)
            {
                if (words[0] == "boot")
                {
                    Send(board.Boot());
                }
                else if (words[0] == "failhash" && words.Length > 1 && int.TryParse(words[1], out int count))
                {
                    board.FailHashCount = count;
                }
                else if (words[0] == "quit")
                {
                    Environment.Exit(0);
                }
                else
                {
                    Console.WriteLine("commands: boot, failhash N, quit");
                }
            }
        }
    }
}
