/*
 * Drives the serial comms manager of a running studio against simulated boards, reached over a
 * pseudo-terminal pair or by TCP to a driver listening on a free network port. Tests open or
 * reconfigure drivers through the manager and its metadata, then either read the status at once or
 * run frames with RunningStudio.Until while the driver's threads talk to the board. Outcomes are
 * checked as statuses, lines the board receives, log lines, studio events and modals. xUnit builds
 * the class per test, so each test starts from a fresh studio, and Dispose resets it before
 * closing the boards in owned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BotTangoSerial;
using JalveVio.Bottango.UI;
using Xunit;

[Collection("Engine")]
public class SerialCommsManagerTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly SerialCommsManager manager = SerialCommsManager.Instance;
    private readonly List<IDisposable> owned = new List<IDisposable>();

    private SerialControllerMetaData Meta(SerialController controller) => manager.controllerMetaData[controller];

    /// <summary>
    /// For statuses that the next search pass may replace at once.
    /// </summary>
    private bool HadStatus(SerialControllerStatus status) => studio.Events.OfType<UIEvent_ControllerStatusChanged>().Any(e => e.status == status);

    /// <summary>
    /// Sets the driver to listen on a free network port and connects a board to it.
    /// </summary>
    private TestBoard ConnectBoard(SerialController controller, Func<string, string[]> answer = null)
    {
        // Mode and port go on the metadata before the open call, which reads them.
        Meta(controller).communicationType = SerialCommunicationType.NetworkedSockets;
        Meta(controller).networkPort = Studio.Tests.Serial.TestBoard.FreePort();
        manager.AttemptOpenSerialController(controller);
        // Opening a network driver sets its waiting status before the call returns, with no frame
        // run.
        Assert.Equal(SerialControllerStatus.WaitingForNetworkConnection, Meta(controller).Status);
        TestBoard board = TestBoard.ConnectTcp(Meta(controller).networkPort, answer);
        owned.Add(board);
        return board;
    }

    /// <summary>
    /// A board connected and synced, once the replies to the handshake and the first sync, which
    /// come with no command waiting, have been read.
    /// </summary>
    private TestBoard SyncedBoard(SerialController controller)
    {
        TestBoard board = ConnectBoard(controller);
        RunningStudio.Until(() => Meta(controller).Status == SerialControllerStatus.Connected);
        board.WaitFor(raw => raw.StartsWith("tSYN,"));
        // Two logged "OK" replies mark both answers as read, so a later wait for a reply is not
        // met by them.
        RunningStudio.Until(() => LogManager.Instance.logMessages.Count(m => m.message.EndsWith("\"OK\"")) >= 2);
        return board;
    }

    [Fact]
    public void StartCreatesDefaultDriverWithEmptyExactPath()
    {
        SerialController controller = manager.GetDefaultController();
        Assert.Equal("Default Driver", Meta(controller).Name);
        Assert.Equal(SerialControllerStatus.BadExactPort, Meta(controller).Status);
        Assert.True(manager.live);
    }

    [Fact]
    public void SerialDriverConnectsToBoardOnPseudoTerminalAndLosesIt()
    {
        Process socat = TestBoard.PseudoTerminals(out string appPort, out string boardPath);
        TestBoard board = TestBoard.OpenDevice(boardPath);
        SerialController controller = manager.GetDefaultController();

        // The app end of the pair is the exact path; the board end is opened by the simulated
        // board.
        Meta(controller).SearchExactPath = appPort;
        manager.AttemptOpenSerialController(controller);
        RunningStudio.Until(() => Meta(controller).Status == SerialControllerStatus.Connected);
        board.WaitFor(raw => raw.StartsWith("tSYN,"));

        // Killing socat removes both pseudo-terminals, which the driver reports as NoPort.
        socat.Kill();
        RunningStudio.Until(() => Meta(controller).Status == SerialControllerStatus.NoPort);
    }

    [Fact]
    public void SerialDriverQueriesAreCheckedBeforeOpening()
    {
        Process socat = TestBoard.PseudoTerminals(out string appPort, out string boardPath);
        SerialController first = manager.GetDefaultController();
        SerialController second = manager.CreateController("Second");
        Meta(first).UseExactPath = false;
        // Leaving exact paths with an empty query is refused at once, before any port is opened;
        // each status here is read right after the call.
        manager.AttemptOpenSerialController(first);
        Assert.Equal(SerialControllerStatus.EmptyQuery, Meta(first).Status);

        // With the pair open, this prefix matches more than one port, as the status shows.
        Meta(first).SearchQuery = "/dev/pts/";
        manager.AttemptOpenSerialController(first);
        Assert.Equal(SerialControllerStatus.MultipleQueryHits, Meta(first).Status);

        Meta(second).UseExactPath = false;
        // A query overlapping the first driver's is refused as a collision, even though the first
        // never opened a port.
        Meta(second).SearchQuery = "/dev/pts";
        manager.AttemptOpenSerialController(second);
        Assert.Equal(SerialControllerStatus.CollidedQuery, Meta(second).Status);
        socat.Kill();
    }

    [Fact]
    public void NetworkDriverConnectsWhenBoardDoesAndItsPortIsItsOwn()
    {
        SerialController controller = manager.GetDefaultController();
        TestBoard board = SyncedBoard(controller);

        SerialController second = manager.CreateController("Second");
        Meta(second).communicationType = SerialCommunicationType.NetworkedSockets;
        // Reusing the port the first driver is connected on is refused as soon as the second
        // driver is opened.
        Meta(second).networkPort = Meta(controller).networkPort;
        manager.AttemptOpenSerialController(second);
        Assert.Equal(SerialControllerStatus.CollidedNetworkController, Meta(second).Status);
    }

    [Theory]
    [InlineData("0.4.0", true, SerialControllerStatus.BadVersion)]
    [InlineData(SerialCommsManager.DRIVER_VERSION, false, SerialControllerStatus.NotAcceptingCommands)]
    public void HandshakeReplySetsStatus(string version, bool accepting, SerialControllerStatus expected)
    {
        SerialController controller = manager.GetDefaultController();
        // The board answers with the given version and accepting flag; the stored version is
        // checked in both cases, one failing on the version, one on the flag.
        ConnectBoard(controller, raw => TestBoard.Standard(raw, version, accepting));
        RunningStudio.Until(() => Meta(controller).Status == expected);
        Assert.Equal(version, Meta(controller).DriverVersion);
    }

    [Fact]
    public void SilentBoardTimesOutAndIsAskedAgain()
    {
        SerialController controller = manager.GetDefaultController();
        // An answer function that returns no lines keeps the board silent.
        TestBoard board = ConnectBoard(controller, raw => new string[0]);
        board.WaitFor(raw => raw.StartsWith("hRQ,"));
        // The timed-out status is checked through the recorded events, and the wait allows 10
        // seconds instead of the default 8.
        RunningStudio.Until(() => HadStatus(SerialControllerStatus.HandshakeTimedOut), 10000);
        // A second start log shows the driver listens again, so a new board can connect and is
        // sent the handshake request anew.
        RunningStudio.Until(() => LogManager.Instance.logMessages.Count(m => m.message.StartsWith("Starting Networked Controller")) >= 2);
        TestBoard again = TestBoard.ConnectTcp(Meta(controller).networkPort, raw => new string[0]);
        owned.Add(again);
        again.WaitFor(raw => raw.StartsWith("hRQ,"));
    }

    [Fact]
    public void DeviceErrorSetsDriverNotLiveAndShowsItsText()
    {
        SerialController controller = manager.GetDefaultController();
        // Only the sync request gets the error; the handshake is answered normally, so the error
        // comes after a connection.
        ConnectBoard(controller, raw => raw.StartsWith("tSYN") ? new[] { "errNoSpaceAvailable" } : TestBoard.Standard(raw, SerialCommsManager.DRIVER_VERSION, true));
        RunningStudio.Until(() => Meta(controller).Status == SerialControllerStatus.CantOpenPort);
        Assert.True(Meta(controller).Disabled);
        // Exactly one modal is raised, with a text naming the effector limit.
        var modal = studio.Events.OfType<UIEvent_ShowGenericModal>().Single();
        Assert.Contains("max number of allowed registered effectors", modal.modalData.bodyText);
    }

    [Fact]
    public void BoardResetRegistersEffectorsAgain()
    {
        SerialController controller = manager.GetDefaultController();
        TestBoard board = SyncedBoard(controller);
        // Adding and starting an event caster registers it on the board, seen as the rECTrig line.
        controller.AddEventCaster(new TriggerEventCasterHardwareConfiguration("trigger")).Start();
        board.WaitFor(raw => raw == "rECTrig,trigger");

        // The board announcing a boot makes the driver reset and listen again; the new connection
        // must then be synced and the caster registered again without the test adding it.
        board.Send("BOOT");
        RunningStudio.Until(() => HadStatus(SerialControllerStatus.Resetting));
        RunningStudio.Until(() => LogManager.Instance.logMessages.Count(m => m.message.StartsWith("Starting Networked Controller")) >= 2);
        TestBoard again = TestBoard.ConnectTcp(Meta(controller).networkPort);
        owned.Add(again);
        again.WaitFor(raw => raw.StartsWith("tSYN,"));
        again.WaitFor(raw => raw == "rECTrig,trigger");
    }

    [Fact]
    public void CommandFailingItsCheckIsSentAgainUntilUndelivered()
    {
        SerialController controller = manager.GetDefaultController();
        TestBoard board = SyncedBoard(controller);
        // The board fails the next 100 checks, so every resend of the registration fails too and
        // the command ends undelivered.
        board.FailChecks = 100;
        controller.AddEventCaster(new TriggerEventCasterHardwareConfiguration("trigger")).Start();
        RunningStudio.Until(() => Meta(controller).Status == SerialControllerStatus.CommandUndelivered);
        Assert.True(Meta(controller).Disabled);
    }

    [Fact]
    public void EffectorCurvesGoOutInTimeOrderAndStopClearsTheBoard()
    {
        SerialController controller = manager.GetDefaultController();
        TestBoard board = SyncedBoard(controller);
        ISerialEffector effector = controller.AddEventCaster(new TriggerEventCasterHardwareConfiguration("trigger"));
        effector.Start();
        board.WaitFor(raw => raw == "rECTrig,trigger");

        effector.AddCurve(new BezierCurve(new Point(1f, 0f), new Point(0f, 0f), new Point(2f, 1f), new Point(0f, 0f)));
        effector.AddCurve(new BezierCurve(new Point(2f, 1f), new Point(0f, 0f), new Point(2.5f, 0f), new Point(0f, 0f)));
        // The varying field is matched loosely; the rest are the curves scaled by 1000, e.g. the
        // second curve's span from 2 to 2.5 appears as 500 and its start value 1 as 1000.
        Assert.Matches("^sC,trigger,[0-9]+,1000,0,0,0,1000,0,0$", board.WaitFor(raw => raw.StartsWith("sC,")));
        Assert.Matches("^sC,trigger,[0-9]+,500,1000,0,0,0,0,0$", board.WaitFor(raw => raw.StartsWith("sC,")));

        // Clearing the effector, stopping all movement and stopping the driver each send their own
        // line, awaited in this order.
        effector.ClearAllCurves();
        board.WaitFor(raw => raw == "xUC,trigger");
        manager.StopAllMovement();
        board.WaitFor(raw => raw == "xC");
        manager.StopController(controller);
        board.WaitFor(raw => raw == "xE");
        // The started flag clears only after xE goes out, so it is awaited over frames.
        RunningStudio.Until(() => !controller.IsStarted);
    }

    [Fact]
    public void LiveSwitchesAndDriverListChanges()
    {
        SerialController first = manager.GetDefaultController();
        // Turning the manager off and on changes the status at once; turning one driver off is
        // only seen after frames.
        manager.SetLive(false);
        Assert.Equal(SerialControllerStatus.MasterNotLive, Meta(first).Status);
        manager.SetLive(true);
        Assert.Equal(SerialControllerStatus.BadExactPort, Meta(first).Status);

        manager.SetControllerLive(first, false);
        RunningStudio.Until(() => Meta(first).Status == SerialControllerStatus.ControllerNotLive);
        manager.SetControllerLive(first, true);
        Assert.Equal(SerialControllerStatus.BadExactPort, Meta(first).Status);

        SerialController second = manager.CreateController("Second");
        var effector = new TestEffector();
        effector.RegisterWithSerialController(second);
        // Deleting a driver returns its effectors and moves them to the remaining default driver.
        Assert.Equal(new[] { effector }, manager.DeleteController(second));
        Assert.Same(first, effector.controller);
        Assert.Contains(studio.Events, e => e is UIEvent_ControllerDestroyed d && d.controller == second);
        // What the deleted driver's loop reports as it ends changes nothing.
        manager.OnHandshakeSuccessful(second, SerialCommsManager.DRIVER_VERSION);
        manager.OnError(second, new DeviceResetException(), false);
        UnityEngine.EngineLoop.Step(0.02f);

        // Restoring at index 0 puts the deleted driver back first, where it becomes the default.
        manager.RestoreController(second, new SerialControllerMetaData("Second"), 0);
        Assert.Same(second, manager.GetDefaultController());

        var saved = new SerialControllerMetaData("Saved") { LiveOnLaunch = false };
        // Restoring a saved list replaces the drivers; a metadata not live on launch comes back
        // disabled and not live.
        manager.InitAsRestore(new List<SerialControllerMetaData> { saved });
        Assert.Equal("Saved", Meta(manager.GetDefaultController()).Name);
        Assert.True(saved.Disabled);
        Assert.Equal(SerialControllerStatus.ControllerNotLive, saved.Status);
    }

    /// <summary>
    /// Each row is an error, the status it must lead to and a fragment of the modal text, with null
    /// meaning no modal is raised.
    /// </summary>
    public static IEnumerable<object[]> Errors => new[]
    {
        new object[] { new HandshakeTimeoutException(), SerialControllerStatus.HandshakeTimedOut, null },
        new object[] { new SerialDeviceException("errServoCollision"), SerialControllerStatus.CantOpenPort, "Already registered effector on given pin." },
        new object[] { new SerialDeviceException("Access is denied"), SerialControllerStatus.PortIsBusy, "is currently busy" },
        new object[] { new SerialDeviceException("errOther"), SerialControllerStatus.CantOpenPort, "errOther." },
        new object[] { new CommandUndeliverableException(null, "lost"), SerialControllerStatus.CommandUndelivered, "Command not recieved." },
        new object[] { new DeviceResetException(), SerialControllerStatus.Resetting, null },
        new object[] { new ThreadInterruptedException(), SerialControllerStatus.ControllerNotLive, null },
        new object[] { new InvalidOperationException("broken"), SerialControllerStatus.MiscError, "reported an error: broken" },
    };

    [Theory]
    [MemberData(nameof(Errors))]
    public void ErrorsMapToStatusAndModalText(Exception error, SerialControllerStatus expected, string modalText)
    {
        SerialController controller = manager.GetDefaultController();
        // The error is reported as the driver's loop would; the status may change only in a later
        // frame, so it is awaited.
        manager.OnError(controller, error, true);
        RunningStudio.Until(() => Meta(controller).Status == expected);
        // SingleOrDefault also fails the test if more than one modal appears.
        var modal = studio.Events.OfType<UIEvent_ShowGenericModal>().SingleOrDefault();
        Assert.Equal(modalText == null, modal == null);
        if (modalText != null)
        {
            Assert.Contains(modalText, modal.modalData.bodyText);
        }
    }

    public void Dispose()
    {
        studio.Dispose();
        owned.ForEach(o => o.Dispose());
    }
}
