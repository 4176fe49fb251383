/*
 * Exercises Jogger, first on the motor's view alone and then against a test board synced over TCP,
 * where registration lines and command lines are checked. In the view-only test the clock is
 * pinned through SerialTime.Now and the view advances with each EngineLoop step. The board tests
 * wait on lines with WaitFor or with the Receives helper, which accepts its patterns in any order.
 * The motor is added to PartDepot so that it gets a MotorView. Dispose restores the system clock,
 * disposes the studio, and disposes the board when a test created one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class JogTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    // 1000..2000 at 1000 a second: the whole range in 1 s; home 1500 is movement 0.5.
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    /// <summary>
    /// The view comes from motor.partView, which is filled by the AddPart call in the constructor.
    /// </summary>
    private readonly MotorView view;
    /// <summary>
    /// The board stays null unless a test syncs a board, which is why Dispose uses ?. on it.
    /// </summary>
    private TestBoard board;

    public JogTests()
    {
        // The scene shows a motor added to the project in its view, where the motor stands.
        PartDepot.Instance.AddPart(motor, true);
        view = (MotorView)motor.partView;
    }

    private Jogger.JogParams JogTo(float movement)
    {
        // Builds a jog with a single target on the motor's own driver.
        return new Jogger.JogParams(new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), movement) });
    }

    [Fact]
    public void MotorJogMovesViewOverTheTimeItsSpeedAllowsOrAtOnce()
    {
        // The motor starts at home: 1500 on the range 1000..2000 is movement 0.5.
        Assert.Equal(0.5f, view.movement);
        // The clock is pinned to 0 so that the jog starts at a known time.
        SerialTime.Now = 0;
        bool? completed = null;
        Jogger.JogParams jog = JogTo(1f);
        // completed stays null until the jog reports, and then holds whether the jog finished.
        jog.onComplete = c => completed = c;
        Jogger.SendJog(jog);

        // Half the range at full speed is 0.5 s, doubled for a jog; eased, half the time is half way.
        SerialTime.Now = 500;
        // The step length is the same at 500 and 1000 ms, so the view's position follows
        // SerialTime.Now rather than the step.
        EngineLoop.Step(0.02f);
        Assert.Equal(0.75f, view.movement, 3);
        Assert.Null(completed);
        SerialTime.Now = 1000;
        EngineLoop.Step(0.02f);
        Assert.Equal(1f, view.movement);
        Assert.True(completed);

        Jogger.JogParams instant = JogTo(0.2f);
        instant.instant = true;
        // An instant jog puts the view at its target within SendJog itself, with no step needed.
        Jogger.SendJog(instant);
        Assert.Equal(0.2f, view.movement);
    }

    [Fact]
    public void MotorJogOnConnectedDriverRegistersServoThenSendsCurve()
    {
        SerialController controller = SerialCommsManager.Instance.GetDefaultController();
        board = AnimationBoards.Synced(controller);
        motor.RegisterWithSerialController(controller);
        motor.SetLive(true);
        // The registration line carries the motor's constructor arguments in order: pin 9, 1000,
        // 2000, 1000, 1500.
        Assert.Equal("rSVPin,9,1000,2000,1000,1500", board.WaitFor(raw => raw.StartsWith("r")));

        Jogger.SendJog(JogTo(1f));
        // Fields: start, duration 1000 ms, 0.5 with its handle 500 ms on, 1 with its handle 500 ms back.
        Assert.Matches("^sC,9,[0-9]+,1000,500,500,0,1000,-500,0$", board.WaitFor(raw => raw.StartsWith("sC,")));
        // Waits for the view to reach 1 so that the motor stands at 2000 before the driver is
        // switched off.
        RunningStudio.Until(() => view.movement == 1f);

        // The driver switched off and on registers the servo where it stands, and moves it again.
        SerialCommsManager.Instance.SetControllerLive(controller, false);
        // The test waits for the controller to stop before switching it on again, so the restart
        // is a real restart.
        RunningStudio.Until(() => !controller.IsStarted);
        SerialCommsManager.Instance.SetControllerLive(controller, true);
        RunningStudio.Until(() => controller.IsStarted);
        using TestBoard again = TestBoard.ConnectTcp(SerialCommsManager.Instance.controllerMetaData[controller].networkPort);
        // The last field is now 2000, which is movement 1 on the range 1000..2000.
        Assert.Equal("rSVPin,9,1000,2000,1000,2000", again.WaitFor(raw => raw.StartsWith("r")));
        Jogger.SendJog(JogTo(0.5f));
        Assert.StartsWith("sC,9,", again.WaitFor(raw => raw.StartsWith("sC")));
    }

    /// <summary>
    /// Waits until the board has taken a line matching each pattern, in any order.
    /// </summary>
    private void Receives(params string[] patterns)
    {
        // Each received line removes the first remaining pattern it matches, so one line satisfies
        // only one pattern, even if it matches several of them.
        List<string> left = patterns.ToList();
        while (left.Count > 0)
        {
            // Only lines that match some pattern still left are taken here.
            string raw = board.WaitFor(r => left.Any(p => Regex.IsMatch(r, p)));
            left.Remove(left.First(p => Regex.IsMatch(raw, p)));
        }
    }

    [Fact]
    public void OtherKindsJogToTheirTargetsAndSendTheirCommands()
    {
        SerialController controller = SerialCommsManager.Instance.GetDefaultController();
        board = AnimationBoards.Synced(controller);
        OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
        TriggerEvent pop = new TriggerEvent("Pop", "pop");
        ColorLight eye = new ColorLight("Eye", "eye", Color.black);
        PoseMixer mixer = new PoseMixer("Face", new List<TargetPose> { new TargetPose("Open", new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), 1f) }) });
        // All four parts are registered and set live on the same controller, with the motor last.
        foreach (EffectorPart part in new EffectorPart[] { lamp, pop, eye, motor })
        {
            part.RegisterWithSerialController(controller);
            part.SetLive(true);
        }
        // The registration lines may arrive in any order, so they are matched as a set.
        Receives("^rECOnOff,lamp,0$", "^rECTrig,pop$", "^rECColor,eye,0,0,0$", "^rSVPin,9,");

        Jogger.JogParams jog = new Jogger.JogParams(new List<IAnimatableDriverTarget>
        {
            new OnOffDriverTarget(lamp.GetAnimatableDriver(), true),
            new TriggerDriverTarget(pop.GetAnimatableDriver()),
            ColorDriverTargetUtil.ColorToDimensionalTarget(eye.GetAnimatableDriver(), new Color(1f, 0.5f, 0f)),
            new DimensionalMovementDriverTarget(mixer.GetAnimatableDriver(), new List<MovementDriverTarget> { new MovementDriverTarget(mixer.GetAnimatableDriver(), 1f) })
        });
        // Instant, so every driver's target and the view can be checked as soon as SendJog
        // returns.
        jog.instant = true;
        Jogger.SendJog(jog);

        Assert.True((lamp.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on);
        Assert.IsType<TriggerDriverTarget>(pop.GetAnimatableDriver().GetCurrentTarget());
        Assert.Equal(new Color(1f, 0.5f, 0f), ColorDriverTargetUtil.DimensionalTargetToColor(eye.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget));
        // The motor reaches 1 through the mixer, although the jog carries no motor target of its
        // own.
        Assert.Equal(1f, view.movement);
        // The colour (1, 0.5, 0) goes out as 255,128,0, because 0.5 × 255 = 127.5 and that rounds
        // to 128.
        Receives("^sCO,lamp,-?[0-9]+,1$", "^sCT,pop,-?[0-9]+$", "^sCCI,eye,255,128,0$", "^sCI,9,1000$");
    }

    public void Dispose()
    {
        // Puts back the system clock in place of the SerialTime.Now the tests set.
        SerialTime._time = new SystemTimeProvider();
        studio.Dispose();
        board?.Dispose();
    }
}
