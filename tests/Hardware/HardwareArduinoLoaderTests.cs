/*
 * Tests an Arduino firmware uploader against a pseudo-terminal pair: one end goes to the uploader,
 * and the other can be answered by a background thread acting as the bootloader, which records the
 * page bytes it receives. The state and progress callbacks append to lists and fail the test if
 * they run on a thread other than the test's. Each test runs frames until the upload ends, then
 * checks the states, progress, program bytes or error log lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ArduinoUploader;
using ArduinoUploader.Hardware;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class HardwareArduinoLoaderTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly HardwareArduinoLoader loader = UnityEngine.Object.FindObjectOfType<HardwareArduinoLoader>();
    private readonly List<State> states = new List<State>();
    private readonly List<double> progress = new List<double>();
    private readonly int mainThread = Environment.CurrentManagedThreadId;
    private Process socat;

    private void Upload(string port, ArduinoModel model)
    {
        loader.Upload(port, model, state =>
        {
            Assert.Equal(mainThread, Environment.CurrentManagedThreadId);
            states.Add(state);
        }, value =>
        {
            Assert.Equal(mainThread, Environment.CurrentManagedThreadId);
            progress.Add(value);
        });
    }

    private bool Ended() => states.Contains(State.UploadComplete) || states.Contains(State.UploadFailed);

    /// <summary>
    /// Plays the board's bootloader on the port: answers each STK500 command with in-sync and OK,
    /// after 50 ms of work, and keeps the bytes of the pages it is sent.
    /// </summary>
    private static List<byte> Bootloader(string path)
    {
        var program = new List<byte>();
        // A buffer size of 1 turns off the stream's buffering, so each reply reaches the device at
        // once rather than waiting for a flush.
        var port = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        Func<int, byte[]> read = count =>
        {
            var bytes = new byte[count];
            port.ReadExactly(bytes);
            return bytes;
        };
        // IsBackground keeps this thread from holding the process open once the tests end.
        new Thread(() =>
        {
            try
            {
                int command;
                // ReadByte returns -1 at end of stream, which ends the loop; a short ReadExactly
                // throws EndOfStreamException, an IOException, which the catch below swallows so
                // the thread simply stops.
                while ((command = port.ReadByte()) >= 0)
                {
                    // Commands 0x55 and 0x64 carry two field bytes and others none; for 0x64 the
                    // two are a big-endian page length, e.g. 0x00, 0x02 reads two program bytes
                    // after one more byte is skipped.
                    byte[] fields = read(command == 0x55 || command == 0x64 ? 2 : 0);
                    if (command == 0x64)
                    {
                        read(1);
                        // The test reads this list under the same lock, since this thread appends
                        // to it.
                        lock (program)
                        {
                            program.AddRange(read(fields[0] << 8 | fields[1]));
                        }
                    }
                    // Every command ends with one more byte, read and dropped before the reply.
                    read(1);
                    Thread.Sleep(50);
                    port.Write(new byte[] { 0x14, 0x10 });
                }
            }
            catch (IOException)
            {
            }
        }) { IsBackground = true }.Start();
        return program;
    }

    [Fact]
    public void UploadWritesTheFirmwareAndReportsOnTheMainThread()
    {
        socat = TestBoard.PseudoTerminals(out string appPort, out string boardPath);
        List<byte> program = Bootloader(boardPath);
        Upload(appPort, ArduinoModel.UnoR3);
        RunningStudio.Until(Ended);
        Assert.Equal(new[] { State.Uploading, State.UploadComplete }, states);
        // Exactly one progress report, of 1.0, is expected for the whole upload.
        Assert.Equal(new[] { 1.0 }, progress);
        lock (program)
        {
            Assert.Equal(new byte[] { 0xFF, 0xCF }, program);
        }
    }

    [Theory]
    [InlineData("/dev/pts/none", ArduinoModel.Mega2560)]
    [InlineData(null, ArduinoModel.Leonardo)]
    public void UploadWithoutPortOrFirmwareFails(string port, ArduinoModel model)
    {
        socat = TestBoard.PseudoTerminals(out string appPort, out string boardPath);
        // A null port takes the live pseudo-terminal, so that case fails with a reachable port.
        Upload(port ?? appPort, model);
        RunningStudio.Until(Ended);
        Assert.Equal(State.UploadFailed, states.Last());
        RunningStudio.Until(() => LogManager.Instance.logMessages.Any(m => m.messageType == LogMessage.MessageType.Error && m.message.StartsWith("ERR: ")));
    }

    [Fact]
    public void SilentUploadTimesOutAfterFiveSeconds()
    {
        socat = TestBoard.PseudoTerminals(out string appPort, out string boardPath);
        // No bootloader thread is started here, so nothing on the board side answers.
        Upload(appPort, ArduinoModel.UnoClone);
        RunningStudio.Until(() => states.Count > 0);
        // Timing starts from the first state report, so the span covers the uploader's wait of
        // about five seconds; the default 8000 ms limit of Until leaves room for it.
        float start = Time.realtimeSinceStartup;
        RunningStudio.Until(Ended);
        Assert.Equal(new[] { State.Uploading, State.UploadFailed }, states);
        Assert.InRange(Time.realtimeSinceStartup - start, 4.9f, 5.1f);
        Assert.Contains(LogManager.Instance.logMessages, m => m.message.StartsWith("ERR: Timed out"));
    }

    public void Dispose()
    {
        studio.Dispose();
        socat?.Kill();
    }
}
