/*
 * Tests the hardware menu of a freshly started studio: its status, configure and log modes, the
 * driver list and details, and the driver log view. Scene objects are reached by reflection on
 * their serialized fields, and a list's shown rows are the active children under its content or
 * template's parent. Tests call menu handlers or manager methods directly, read what is shown, run
 * frames with RunningStudio.Until for serial work, and check undo and redo. Boards, sockets and
 * the pseudo-terminal process a test makes are released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BotTangoSerial;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// In the Engine collection with the other tests that start the studio, so none of them run at the
/// same time.
/// </summary>
[Collection("Engine")]
public class HardwareMenuTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly SerialCommsManager manager = SerialCommsManager.Instance;
    private readonly List<IDisposable> owned = new List<IDisposable>();
    private Process socat;

    /// <summary>
    /// A serialized field of a scene object, as the scene set it.
    /// </summary>
    private static T Field<T>(object target, string name)
    {
        // Looks the field up on the object's runtime type, public or not; a wrong name makes
        // GetField return null so GetValue throws, and a wrong T throws on the cast.
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    private static T Part<T>(string name) => Field<T>(Scene.hardwareMenu, name);

    /// <summary>
    /// The shown children of a list, in their order.
    /// </summary>
    private static List<T> Shown<T>(Transform parent)
    {
        // A Transform enumerates its direct children; inactive ones, such as a hidden template,
        // are dropped, and a child without a T gives null.
        return parent.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<T>()).ToList();
    }

    private static List<HardwareMenuDriverCell> DriverCells() => Shown<HardwareMenuDriverCell>(Field<Transform>(Part<HardwareMenuDriversList>("driversList"), "content"));

    /// <summary>
    /// Single requires exactly one active child under the selection transition, otherwise it
    /// throws; the cell counts as selected when that child is named "selected".
    /// </summary>
    private static bool Selected(HardwareMenuDriverCell cell) => cell.selectedTransition.transform.Cast<Transform>().Single(t => t.gameObject.activeSelf).name == "selected";

    private static string IndicatorColor(HardwareMenuDriverCell cell) => cell.controllerStatusIndicator.transform.Cast<Transform>().Single(t => t.gameObject.activeSelf).name;

    /// <summary>
    /// Status lines are the active siblings of the line template, in order, e.g. "Default Driver:
    /// BadExactPort".
    /// </summary>
    private static List<string> StatusLines() => Shown<TextMeshProUGUI>(Field<TextMeshProUGUI>(Part<HardwareStatusMenu>("statusMenu"), "lineTemplate").transform.parent).Select(l => l.text).ToList();

    private static List<HardwareLogCell> LogCells(HardwareMenu menu) => Shown<HardwareLogCell>(Field<HardwareLogCell>(Field<HardwareLogMenu>(menu, "driverLogMenu"), "driverLogCellTemplate").transform.parent);

    /// <summary>
    /// The mode whose tab, group and nose are shown; each other mode's are all hidden.
    /// </summary>
    private static string ShownMode()
    {
        // Where is lazy, so the check that a mode's three parts agree runs while Single
        // enumerates; Single then fails unless exactly one mode is shown.
        var shown = new[] { "status", "configure", "log" }.Where(mode =>
        {
            bool[] parts = { Field<GameObject>(Part<ModeTab>(mode + "Tab"), "activeHighlight").activeSelf, Part<GameObject>(mode + "Group").activeSelf, Part<GameObject>(mode + "Nose").activeSelf };
            Assert.True(parts.All(p => p) || parts.All(p => !p));
            return parts[0];
        });
        return shown.Single();
    }

    [Fact]
    public void StartOpensStatusTabListingEachDriver()
    {
        Assert.True(Scene.hardwareMenu.gameObject.activeInHierarchy);
        Assert.Equal("status", ShownMode());
        manager.CreateController("Second");
        // A driver created through the manager gets its status line with no menu call, after the
        // existing one.
        Assert.Equal(new[] { "Default Driver: BadExactPort", "Second: BadExactPort" }, StatusLines());
    }

    [Theory]
    [InlineData("SetConfigure", "configure")]
    [InlineData("SetLog", "log")]
    [InlineData("SetStatus", "status")]
    public void TabSwitchShowsOnlyItsMode(string handler, string mode)
    {
        // Switching to log first makes the SetStatus case a real change rather than the start-up
        // default.
        Scene.hardwareMenu.SetLog();
        typeof(HardwareMenu).GetMethod(handler).Invoke(Scene.hardwareMenu, null);
        Assert.Equal(mode, ShownMode());
    }

    [Fact]
    public void AddedDriverIsListedSelectedAndUndoRedoKeepsItsPlace()
    {
        Scene.hardwareMenu.SetConfigure();
        // The menu's CreateController names the driver "New Driver", lists it last and selects it;
        // this step is what undo reverts.
        Scene.hardwareMenu.CreateController();
        List<HardwareMenuDriverCell> cells = DriverCells();
        Assert.Equal(new[] { "Default Driver", "New Driver" }, cells.Select(c => c.controllerName.text));
        Assert.Equal(new[] { false, true }, cells.Select(Selected));

        StudioUndo.Instance.Undo();
        Assert.Equal(new[] { "Default Driver" }, DriverCells().Select(c => c.controllerName.text));
        Assert.True(Selected(DriverCells().Single()));
        Assert.Single(manager.GetAllControllers());

        // Created between undo and redo, so redo must put New Driver back at index 1, ahead of
        // Third, rather than at the end; the manager's own order is checked too.
        manager.CreateController("Third");
        StudioUndo.Instance.Redo();
        Assert.Equal(new[] { "Default Driver", "New Driver", "Third" }, DriverCells().Select(c => c.controllerName.text));
        Assert.Equal("New Driver", manager.controllerMetaData[manager.GetAllControllers()[1]].Name);
    }

    [Fact]
    public void ClickSelectsOnlyThatCellAndOnce()
    {
        Scene.hardwareMenu.SetConfigure();
        manager.CreateController("Second");
        List<HardwareMenuDriverCell> cells = DriverCells();
        Func<int> selections = () => studio.Events.OfType<UIEvent_ControllerSelected>().Count();

        // The first cell is already selected, so clicking it raises no selection event; clicking
        // the second twice raises only one.
        cells[0].HandleClick();
        Assert.Equal(0, selections());
        cells[1].HandleClick();
        cells[1].HandleClick();
        Assert.Equal(1, selections());
        Assert.Equal(new[] { false, true }, cells.Select(Selected));
        cells[0].HandleClick();
        Assert.Equal(new[] { true, false }, cells.Select(Selected));
    }

    [Fact]
    public void DetailsConnectSwitchToNetworkAndRename()
    {
        Scene.hardwareMenu.SetConfigure();
        var details = Part<HardwareMenuDriverDetails>("driverDetails");
        SerialController controller = manager.GetDefaultController();
        SerialControllerMetaData metaData = manager.controllerMetaData[controller];
        HardwareMenuDriverCell cell = DriverCells().Single();
        // The board end of the pair is opened as a board, so the app end has something to
        // handshake with.
        socat = TestBoard.PseudoTerminals(out string appPort, out string boardPath);
        owned.Add(TestBoard.OpenDevice(boardPath));
        int networkPort = Studio.Tests.Serial.TestBoard.FreePort();

        // The network port is set before the path, so it is already in place for the later switch
        // to sockets; setting the path starts the serial connection.
        details.SetNetworkPort(networkPort.ToString());
        details.SetPath(appPort);
        RunningStudio.Until(() => metaData.Status == SerialControllerStatus.Connected);
        Assert.Equal("Green", IndicatorColor(cell));

        // After switching to sockets the driver waits for a board on the network port, shown
        // yellow until ConnectTcp connects one.
        details.SetCommunicationType((int)SerialCommunicationType.NetworkedSockets);
        RunningStudio.Until(() => metaData.Status == SerialControllerStatus.WaitingForNetworkConnection);
        Assert.Equal("Yellow", IndicatorColor(cell));
        owned.Add(TestBoard.ConnectTcp(networkPort));
        RunningStudio.Until(() => metaData.Status == SerialControllerStatus.Connected);

        details.SetName("Arm Driver");
        Assert.Equal("Arm Driver", cell.controllerName.text);
        Assert.Equal("Arm Driver", controller.Name);
        // Sending a command makes the driver log an outgoing line, which must carry the new name.
        controller.ClearAllEffectorCurves();
        RunningStudio.Until(() => LogManager.Instance.logMessages.Any(m => m.message.EndsWith("Arm Driver \"xC,h187\"")));
        // Undo of the rename restores the name in both the cell and the metadata; redo puts it
        // back in the cell.
        StudioUndo.Instance.Undo();
        Assert.Equal("Default Driver", cell.controllerName.text);
        Assert.Equal("Default Driver", metaData.Name);
        StudioUndo.Instance.Redo();
        Assert.Equal("Arm Driver", cell.controllerName.text);
    }

    [Fact]
    public void LogTabShowsSerialLinesWithMarksAndSavesThem()
    {
        SerialController controller = manager.GetDefaultController();
        // The driver is set to sockets on a free port directly on its metadata, then opened; the
        // board answers each sync with an error and everything else as a current, accepting board.
        manager.controllerMetaData[controller].communicationType = SerialCommunicationType.NetworkedSockets;
        manager.controllerMetaData[controller].networkPort = Studio.Tests.Serial.TestBoard.FreePort();
        manager.AttemptOpenSerialController(controller);
        owned.Add(TestBoard.ConnectTcp(manager.controllerMetaData[controller].networkPort, raw => raw.StartsWith("tSYN") ? new[] { "errNoServoOnPin" } : TestBoard.Standard(raw, SerialCommsManager.DRIVER_VERSION, true)));
        // That device error puts the driver in CantOpenPort; waiting for it makes sure the error
        // line is logged.
        RunningStudio.Until(() => manager.controllerMetaData[controller].Status == SerialControllerStatus.CantOpenPort);
        var effector = new TestEffector();
        effector.RegisterWithSerialController(controller);
        // Registering an effector and sanitizing against an empty list are further log sources;
        // the loop below expects at least one cell of each of the five kinds.
        manager.controllerMetaData[controller].Sanitize(new List<IHardwareEffector>());

        Scene.hardwareMenu.SetLog();
        List<HardwareLogCell> cells = LogCells(Scene.hardwareMenu);
        Assert.Equal(LogManager.Instance.logMessages.Count, cells.Count);
        foreach (string mark in new[] { "inImage", "outImage", "errImage", "warnImage", "logImage" })
        {
            Assert.Contains(cells, c => Field<GameObject>(c, mark).activeSelf);
        }

        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.txt");
        Crosstales.FB.FileBrowser.Instance.userPath = file;
        Part<HardwareLogMenu>("driverLogMenu").SaveLog();
        // The saved file ends each message with CRLF, so splitting leaves an empty last piece,
        // which SkipLast drops.
        Assert.Equal(LogManager.Instance.logMessages.Select(m => m.message), File.ReadAllText(file).Split("\r\n").SkipLast(1));
        File.Delete(file);
        // With an empty path nothing is written, but the browser still closes, giving the second
        // closed event awaited below.
        Crosstales.FB.FileBrowser.Instance.userPath = string.Empty;
        Part<HardwareLogMenu>("driverLogMenu").SaveLog();
        Assert.False(File.Exists(file));
        RunningStudio.Until(() => studio.Events.OfType<UIEvent_FileBrowswerClosed>().Count() == 2);
    }

    [Fact]
    public void LogOpenedWithMoreThan250LinesShowsTheLast250()
    {
        // The engine is reset and the scene loaded again before NewProject, so the menu meets a
        // log already longer than 250 lines.
        EngineLoop.Reset();
        Scene.Load();
        for (int i = 0; i < 300; i++)
        {
            LogManager.Instance.Log("line " + i);
        }
        Scene.NewProject();
        List<HardwareLogCell> cells = LogCells(Scene.hardwareMenu);
        Assert.Equal(250, cells.Count);
        Assert.Equal("      line 50", Field<TextMeshProUGUI>(cells[0], "text").text);
        Assert.True(Field<GameObject>(Part<HardwareLogMenu>("driverLogMenu"), "truncatedMessage").activeSelf);
    }

    [Theory]
    [InlineData("Comms Manager Alive", "      Comms Manager Alive", "log")]
    [InlineData("ERR IOException in SerialControllerLoop: gone trace: at Loop", "      ERR IOException in SerialControllerLoop: gone ", "err")]
    [InlineData("<< (t1) Default Driver \"OK\"", "       (t1) Default Driver \"OK\"", "in")]
    [InlineData(">>> (t1) Default Driver \"xC,h187\"", "      (t1) Default Driver \"xC,h187\"", "out")]
    [InlineData("WARN sanitize controller effector Default Driver", "      WARN sanitize controller effector Default Driver", "warn")]
    public void LogCellShowsTextAndMarkOfItsType(string message, string text, string type)
    {
        // The prefix picks the type, whose colour and image are shown, and the marker is stripped:
        // ">>> (t1)" shows six spaces then "(t1)", while "<< (t1)" keeps its space, giving seven;
        // an error line is cut before "trace:".
        LogManager.Instance.Log(message);
        HardwareLogCell cell = LogCells(Scene.hardwareMenu).Last();
        Assert.Equal(text, Field<TextMeshProUGUI>(cell, "text").text);
        Assert.Equal(Field<Color>(cell, type + "Color"), Field<TextMeshProUGUI>(cell, "text").color);
        // Exactly one image, the one of the message's type, is active among the five.
        Assert.Equal(new[] { type + "Image" }, new[] { "logImage", "errImage", "inImage", "outImage", "warnImage" }.Where(i => Field<GameObject>(cell, i).activeSelf));
    }

    [Theory]
    [InlineData(SerialControllerStatus.Connected, StatusIndicatiorColor.Green)]
    [InlineData(SerialControllerStatus.WaitingForHandshake, StatusIndicatiorColor.Yellow)]
    [InlineData(SerialControllerStatus.ControllerNotLive, StatusIndicatiorColor.Yellow)]
    [InlineData(SerialControllerStatus.HandshakeTimedOut, StatusIndicatiorColor.Red)]
    [InlineData(SerialControllerStatus.BadExactPort, StatusIndicatiorColor.Red)]
    public void StatusMapsToIndicatorColor(SerialControllerStatus status, StatusIndicatiorColor color)
    {
        Assert.Equal(color, ControllerStatusIndicator.GetColor(status));
    }

    public void Dispose()
    {
        studio.Dispose();
        owned.ForEach(o => o.Dispose());
        socat?.Kill();
    }
}
