/*
 * Plays the board's side of a networked controller over loopback TCP. FreePort picks a port, and
 * Connect keeps trying for 3 s until the controller's loop accepts. Lines are split on '\n'.
 * Received text waits in a buffer until a whole line is there, so ReadLine can return one line and
 * keep the rest for the next call. Every wait has a time limit, so a silent controller fails the
 * test instead of hanging it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Studio.Tests.Serial
{
    /// <summary>
    /// The test's side of a networked controller: connects to it on 127.0.0.1 as the board would
    /// and reads and writes lines, each wait bounded.
    /// </summary>
    public sealed class TestBoard : IDisposable
    {
        private readonly TcpClient client;
        /// <summary>
        /// Holds received text not yet returned, which can include a partial last line.
        /// </summary>
        private string incoming = string.Empty;

        private TestBoard(TcpClient client)
        {
            this.client = client;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so the controller
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Retries until the controller's loop thread listens, for up to 3 s.
        /// </summary>
        public static TestBoard Connect(int port)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    return new TestBoard(client);
                }
                catch (SocketException) when (watch.ElapsedMilliseconds < 3000)
                {
                    // A failed client is disposed, and the next attempt uses a new one.
                    client.Dispose();
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// The line a command goes out as: its text, then ",h" and the sum of its bytes.
        /// </summary>
        public static string Hashed(string raw)
        {
            // For example, "xE" has bytes 120 and 69, so it goes out as "xE,h189".
            return raw + ",h" + Encoding.UTF8.GetBytes(raw).Sum(b => b);
        }

        public string ReadLine()
        {
            // A missing line fails the test instead of blocking.
            Xunit.Assert.True(WaitForLine(3000), "no line within 3 s");
            int end = incoming.IndexOf('\n');
            string line = incoming.Substring(0, end);
            // Text after the newline stays buffered for the next read.
            incoming = incoming.Substring(end + 1);
            return line;
        }

        public bool NothingWithin(int milliseconds)
        {
            return !WaitForLine(milliseconds);
        }

        public void Write(params string[] lines)
        {
            // Each line gets its own '\n', and all of them go out in one write.
            byte[] bytes = Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + "\n")));
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private bool WaitForLine(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            var buffer = new byte[1024];
            while (incoming.IndexOf('\n') < 0)
            {
                long left = milliseconds - watch.ElapsedMilliseconds;
                // Poll takes microseconds, hence the times 1000. A deadline that has already
                // passed returns false without polling.
                if (left <= 0 || !client.Client.Poll((int)left * 1000, SelectMode.SelectRead))
                {
                    return false;
                }
                int count = client.GetStream().Read(buffer, 0, buffer.Length);
                // Read returns 0 only when the other side has closed the connection.
                Xunit.Assert.True(count > 0, "the controller closed the connection");
                incoming += Encoding.UTF8.GetString(buffer, 0, count);
            }
            return true;
        }
    }
}
