/*
 * Drives the program's animation player over one shared 30 fps, 60-frame clip that has a motor, an
 * on/off, a trigger and an audio track. The constructor registers the parts and the effector,
 * builds each track through the same Track helper, and selects the clip. Tests move time with
 * RunUntil, which advances the serial clock and the engine loop together in 20 ms frames. With
 * those steps the tests check what the view shows, what a synced test board receives, and the
 * events the player raises. Tests cover play with pre-play jogging, seeks with and without a live
 * driver, trigger firing on seeks, TCP API requests, and clamping of the work and record areas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// A 30 fps clip of 60 frames with a motor, an on/off, a trigger and an audio track, played by the
/// program's player on the view and a connected test board.
/// </summary>
[Collection("Engine")]
public class PlayTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 60) { name = "Wave" };
    /// <summary>
    /// The motor's second argument, 9, is the id that its board commands carry after "sC,".
    /// </summary>
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    private readonly MotorView view = new GameObject("Jaw", typeof(MotorView)).GetComponent<MotorView>();
    private readonly OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
    private readonly TriggerEvent pop = new TriggerEvent("Pop", "pop");
    private readonly BotAudioEffector voice;
    private TestBoard board;

    private AnimationPlayer Player => AnimationManager.Instance.animationPlayer;

    public PlayTests()
    {
        // The serial clock starts at 0, and RunUntil advances it in step with the engine. Dispose
        // restores the system clock.
        SerialTime.Now = 0;
        // The free port lets ApiRequestsOverTcp connect its client without clashing with another
        // listener.
        ProjectDefaults.Instance.defaults.apiPort = Studio.Tests.Serial.TestBoard.FreePort();
        EngineLoop.Step(0.02f);
        motor.partView = view;
        PartDepot.Instance.parts.AddRange(new Part[] { motor, lamp, pop });
        AudioSource source = new GameObject("voice").AddComponent<AudioSource>();
        // 8000 samples at 8000 Hz make the voice clip 1 s long.
        source.clip = AudioClip.Create("voice", 8000, 1, 8000, false);
        voice = new BotAudioEffector(source, new MediaPath("voice.wav"));
        MediaManager.Instance.mediaEffectors.Add(voice);

        // The motor moves from 0 at frame 0 to 1 at frame 60, the lamp turns on at frame 40, the
        // trigger is at frame 45 (1.5 s), and the voice starts at frame 30 (1 s).
        Track(motor, t => new List<BotKeyframe> { new MovementKeyframe(t, 0, 0f, true), new MovementKeyframe(t, 60, 1f, true) });
        Track(lamp, t => new List<BotKeyframe> { new OnOffKeyframe(t, 0, false), new OnOffKeyframe(t, 40, true) });
        Track(pop, t => new List<BotKeyframe> { new TriggerKeyframe(t, 45) });
        Track(voice, t => new List<BotKeyframe> { new MediaKeyframe(t, 30, voice.length) });
        AnimationManager.Instance.animationClips.Add(clip);
        AnimationManager.Instance.SelectAnimationClip(clip);
    }

    private void Track(IAnimatable animatable, Func<BotAnimationTrack, List<BotKeyframe>> keyframes)
    {
        BotAnimationTrack track = animatable.CreateNewTrack(clip);
        clip.AddTrack(track);
        track.AddKeyframes(keyframes(track));
    }

    /// <summary>
    /// Steps the clock by 20 ms frames until the condition holds.
    /// </summary>
    private void RunUntil(Func<bool> condition)
    {
        // At most 500 steps of 20 ms, which is 10 s of simulated time. The final assert fails the
        // test if the condition never holds.
        for (int i = 0; i < 500 && !condition(); i++)
        {
            SerialTime.Now += 20;
            EngineLoop.Step(0.02f);
        }
        Assert.True(condition());
    }

    [Fact]
    public void PlayJogsToWorkAreaStartThenPlaysToItsEndOnViewAndBoard()
    {
        SerialController controller = SerialCommsManager.Instance.GetDefaultController();
        board = AnimationBoards.Synced(controller);
        foreach (EffectorPart part in new EffectorPart[] { motor, lamp, pop })
        {
            part.RegisterWithSerialController(controller);
            part.SetLive(true);
        }
        // Frame 15 is 0.5 s, the time whose motor target the view must show once play begins.
        Player.WorkAreaStart = 15;

        Player.StartPlay();
        // Play first jogs to the work area start, so it isn't playing yet but already sits on
        // frame 15.
        Assert.True(Player.PrePlayJogging);
        Assert.Equal(15, Player.selectedFrame);
        RunUntil(() => Player.Playing);
        Assert.Equal(clip.GetTargetsForPlaytime(0.5f).OfType<MovementDriverTarget>().Single().targetMovement, view.movement, 2);

        List<int> frames = new List<int>();
        RunUntil(() =>
        {
            frames.Add(Player.selectedFrame);
            return studio.Events.OfType<UIEvent_AnimationStoppedPlaying>().Any();
        });
        // The frames seen during play must never go backwards.
        Assert.Equal(frames.OrderBy(f => f), frames);
        Assert.Equal(1f, view.movement, 2);
        Assert.True((lamp.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on);

        // The curves go out in the order they start: the motor's, the lamp's at 40, the trigger at 45.
        string motorCurve = board.WaitFor(raw => raw.StartsWith("sC,9,") && !raw.Contains(",0,0,0,0,0"));
        board.WaitFor(raw => raw.StartsWith("sCO,lamp,"));
        board.WaitFor(raw => raw.StartsWith("sCT,pop,"));
        Assert.StartsWith("sC,9,", motorCurve);

        // Looping restarts it; a pause stops it where it is.
        clip.loop = true;
        Player.StartPlay();
        // With looping on, the end of play is reached a second time, and the next wait sees play
        // continuing past frame 40.
        RunUntil(() => studio.Events.OfType<UIEvent_AnimationStoppedPlaying>().Count() == 2);
        RunUntil(() => Player.Playing && Player.selectedFrame > 40);
        Player.RequestPause();
        int pausedAt = Player.selectedFrame;
        Assert.False(Player.Playing);
        SerialTime.Now += 500;
        EngineLoop.Step(0.02f);
        // 500 ms after the pause, the frame has moved by at most one.
        Assert.InRange(Player.selectedFrame, pausedAt - 1, pausedAt + 1);
    }

    [Fact]
    public void SetPlaytimeJogsAtOnceWithoutDriverAndPreviewsAudio()
    {
        UIEvent_AttemptSetPlaytime seek = new UIEvent_AttemptSetPlaytime(1.2f, false) { playAudioPreview = true };
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(seek);

        // 1.2 s at 30 fps is frame 36. With no live driver, the view reaches its target without
        // any stepping.
        Assert.Equal(36, Player.selectedFrame);
        Assert.Equal(clip.GetTargetsForPlaytime(1.2f).OfType<MovementDriverTarget>().Single().targetMovement, view.movement, 3);
        Assert.True(voice.IsPlaying());
        // The voice keyframe starts at 1 s, so the preview plays from 0.2 s into it.
        Assert.Equal(0.2f, voice.GetAudioSource().time, 2);
    }

    [Fact]
    public void SetPlaytimeWithDriverLocksScrubUntilJoggedThenPlaysWhenAsked()
    {
        SerialController controller = SerialCommsManager.Instance.GetDefaultController();
        board = AnimationBoards.Synced(controller);
        motor.RegisterWithSerialController(controller);
        motor.SetLive(true);

        // A click on the timeline at 1.5 s.
        int locksEnded = studio.Events.OfType<UIEvent_ScrubLockEnded>().Count();
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(1.5f, true));
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_ScrubDragEnded());
        UIEvent_ScrubLock scrubLock = studio.Events.OfType<UIEvent_ScrubLock>().Single();
        // The click at 1.5 s locks scrubbing from frame 0 to frame 45 while the live motor jogs.
        Assert.Equal((0, 45), (scrubLock.previousFrame, scrubLock.selectedFrame));
        Assert.NotEqual(0.84f, view.movement, 2);
        RunUntil(() => studio.Events.OfType<UIEvent_ScrubLockEnded>().Count() > locksEnded);
        Assert.Equal(clip.GetTargetsForPlaytime(1.5f).OfType<MovementDriverTarget>().Single().targetMovement, view.movement, 2);
        // The jaw is jogged once, to its target, not also home.
        Assert.Single(board.Received, raw => raw.StartsWith("sC,9,"));

        // Asked as the API asks with no play: the lock also ends once the jog to 1 s is done.
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(1f, true) { isAPICalled = true });
        // This API seek without play locks on frame 30 (1 s).
        Assert.Equal(30, studio.Events.OfType<UIEvent_ScrubLock>().Last().selectedFrame);
        RunUntil(() => studio.Events.OfType<UIEvent_ScrubLockEnded>().Count() > locksEnded + 1);

        // Asked as the API asks: play once the jog to 0.5 s is done.
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(0.5f, true) { isAPICalled = true, playOnComplete = true });
        // Play waits for the jog to finish, so right after the request the player isn't playing.
        Assert.False(Player.Playing);
        RunUntil(() => Player.Playing);
        Assert.Equal(15, studio.Events.OfType<UIEvent_ScrubLock>().Last().selectedFrame);

        // And record once the jog back to 1.5 s is done.
        Player.RequestPause();
        // An active control scheme is set before recording is requested below.
        ControlSchemeManager.Instance.SetActiveControlScheme(ControlSchemeManager.Instance.CreateNewControlScheme());
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(1.5f, true) { isAPICalled = true, recordOnComplete = true });
        Assert.False(Player.Recording || Player.Playing);
        RunUntil(() => Player.Recording && Player.Playing);
        Assert.Equal(45, studio.Events.OfType<UIEvent_ScrubLock>().Last().selectedFrame);

        // A play asked for while a recording jogs to the work area start plays without recording.
        Player.RequestPause();
        Player.WorkAreaStart = 55;
        Player.StartRecord();
        // StartPlay during the recording's pre-play jog turns recording off, so play goes ahead
        // without recording.
        Player.StartPlay();
        Assert.True(Player.PrePlayJogging);
        RunUntil(() => Player.Playing);
        Assert.False(Player.Recording);
    }

    [Fact]
    public void ATriggerFiresOnceWhenASeekLandsOnItsFrameNotOffItAndAgainWhenLandedOnAgain()
    {
        board = AnimationBoards.Synced(SerialCommsManager.Instance.GetDefaultController());
        pop.RegisterWithSerialController(SerialCommsManager.Instance.GetDefaultController());
        pop.SetLive(true);
        // Seeks without a driver, steps 25 frames (500 ms), then drains the board, waiting up to
        // 300 ms for each message and counting pop trigger commands.
        int Fired(float playtime)
        {
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(playtime, false));
            for (int i = 0; i < 25; i++)
            {
                SerialTime.Now += 20;
                EngineLoop.Step(0.02f);
            }
            int fired = 0;
            while (board.Received.TryTake(out string raw, 300))
            {
                fired += raw.StartsWith("sCT,pop,") ? 1 : 0;
                EngineLoop.Step(0.02f);
            }
            return fired;
        }

        // The tuple elements run left to right. The seek to 1.5 s (frame 45) fires once. 1.51 s
        // (45.3 frames) and 1 s fire nothing. Landing on 1.5 s again fires again.
        Assert.Equal((1, 0, 0, 1), (Fired(1.5f), Fired(1.51f), Fired(1f), Fired(1.5f)));
    }

    [Fact]
    public void ApiRequestsOverTcpSelectSeekPlayAndRecord()
    {
        BotAnimationClip other = new BotAnimationClip(30, 30) { name = "Other" };
        AnimationManager.Instance.animationClips.Add(other);
        ControlSchemeManager.Instance.SetActiveControlScheme(ControlSchemeManager.Instance.CreateNewControlScheme());
        using System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", ProjectDefaults.Instance.defaults.apiPort);
        System.IO.StreamWriter api = new System.IO.StreamWriter(client.GetStream()) { AutoFlush = true };
        Assert.True(APIManager.Instance.ServerLive);

        // Naming a clip that doesn't exist, even with play set, neither selects a clip nor starts
        // play, as the next wait and assert show.
        api.WriteLine("{\"clip\": \"Nope\", \"play\": true}");
        api.WriteLine("{\"clip\": \"Other\"}");
        RunUntil(() => AnimationManager.Instance.selectedAnimationClip == other);
        Assert.False(Player.Playing || Player.PrePlayJogging);

        // The time is in milliseconds, so 1000 selects frame 30.
        api.WriteLine("{\"clip\": \"Wave\", \"time\": 1000}");
        RunUntil(() => AnimationManager.Instance.selectedAnimationClip == clip && Player.selectedFrame == 30);
        api.WriteLine("{\"play\": true}");
        RunUntil(() => Player.Playing);
        api.WriteLine("{\"play\": false}");
        RunUntil(() => !Player.Playing);
        api.WriteLine("{\"time\": 500, \"record\": true}");
        RunUntil(() => Player.Recording && Player.Playing);
    }

    [Fact]
    public void WorkAndRecordAreasClampToTheClipAndKeepARecordFrame()
    {
        Player.WorkAreaStart = 80;
        Player.WorkAreaEnd = 90;
        // Both values are set above the 60-frame clip. The end clamps to 60, and the start to 59,
        // one frame below it.
        Assert.Equal((59, 60), (Player.WorkAreaStart, Player.WorkAreaEnd));
        Player.WorkAreaStart = 10;
        Player.WorkAreaEnd = 50;
        Player.RecordAreaStart = 5;
        Player.RecordAreaEnd = 70;
        // The record area is clamped into the 10–50 work area.
        Assert.Equal((10, 50), (Player.RecordAreaStart, Player.RecordAreaEnd));
        Player.RecordAreaStart = 50;
        // A start equal to the end is pulled back to 49, which keeps at least one record frame.
        Assert.Equal((49, 50), (Player.RecordAreaStart, Player.RecordAreaEnd));
    }

    public void Dispose()
    {
        // Restores the real clock that the constructor replaced by setting SerialTime.Now. The
        // board is created only in some tests, hence the null check.
        SerialTime._time = new SystemTimeProvider();
        studio.Dispose();
        board?.Dispose();
    }
}
