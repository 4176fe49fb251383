/*
 * Exercises audio media effectors end to end. Each test writes a real WAV file, wraps it in an
 * audio effector registered in the shared media manager, and lays media keyframes on a 30 fps
 * clip. Playback is driven the way the player drives it: curves are trimmed to a window, evaluated
 * by elapsed milliseconds, and the engine loop is stepped between evaluations. The tests check
 * playback time, muting, pausing, scrub preview, hardware registration over a TCP test board, trim
 * arithmetic, and which keyframe a track targets. The Engine collection keeps these tests from
 * running in parallel with others that share the same singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs tests in one collection one at a time, which matters because MediaManager,
/// SerialCommsManager and LogManager are shared instances.
/// </summary>
[Collection("Engine")]
public class MediaTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own studio, and Dispose
    /// tears it down.
    /// </summary>
    private readonly RunningStudio studio = new RunningStudio();
    /// <summary>
    /// Every test reads frame 30 as 1 s, so the clip runs at 30 fps.
    /// </summary>
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 300);

    /// <summary>
    /// A mono 16-bit WAV file of a tone, as a user would import.
    /// </summary>
    private static string Wav(string name, float seconds)
    {
        // At 8000 samples a second, 2 s gives 16000 samples, which is 32000 data bytes at 2 bytes
        // each.
        int rate = 8000, count = (int)(rate * seconds);
        // Each call writes into a fresh temporary directory, so repeated names never overwrite one
        // another.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name + ".wav");
        using BinaryWriter writer = new BinaryWriter(File.Create(path));
        writer.Write("RIFF"u8);
        // The RIFF chunk size is the 36 header bytes after this field plus the data bytes.
        writer.Write(36 + count * 2);
        writer.Write("WAVEfmt "u8);
        // The fields that follow are the standard PCM fmt chunk: chunk size 16, format 1 (PCM), 1
        // channel, sample rate, byte rate (rate × 2), block align 2 and 16 bits per sample.
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        writer.Write(rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(count * 2);
        for (int i = 0; i < count; i++)
        {
            // The sine advances 0.3 radians per sample, and its amplitude of 8000 stays well
            // inside the 16-bit range.
            writer.Write((short)(Math.Sin(i * 0.3) * 8000));
        }
        return path;
    }

    /// <summary>
    /// An audio effector made from a WAV file and put in MediaManager's list, as importing does.
    /// </summary>
    private static BotAudioEffector AudioEffector(string name, float seconds)
    {
        string path = Wav(name, seconds);
        AudioSource source = new GameObject(name).AddComponent<AudioSource>();
        source.clip = AudioClip.FromWavFile(path);
        BotAudioEffector effector = new BotAudioEffector(source, new MediaPath(path));
        // The effector is added to the shared list so that path lookups such as
        // GetMediaEffectorForPath can find it.
        MediaManager.Instance.mediaEffectors.Add(effector);
        return effector;
    }

    /// <summary>
    /// Each keyframe spans the effector's full length. The track is added straight to the clip's
    /// track list.
    /// </summary>
    private MediaAnimationTrack Track(BotMediaEffector effector, params int[] frames)
    {
        MediaAnimationTrack track = (MediaAnimationTrack)effector.CreateNewTrack(clip);
        clip.animationTracks.Add(track);
        track.AddKeyframes(frames.Select(frame => (BotKeyframe)new MediaKeyframe(track, frame, effector.length)).ToList());
        return track;
    }

    [Fact]
    public void AudioTrackPlaysPausesSeeksAndMutesAsClipTimeMoves()
    {
        BotAudioEffector effector = AudioEffector("voice", 2f);
        MediaAnimationTrack track = Track(effector, 30, 60);
        // A new MediaPath built from the same path string finds the same effector, so the lookup
        // matches on the path's value rather than on the MediaPath object.
        Assert.Same(effector, MediaManager.Instance.GetMediaEffectorForPath(new MediaPath(effector.mediaPath.path)));

        // Played from 1.5 s as the player does: curves in the window, trimmed to it, evaluated each frame.
        List<IMovementCurve> curves = track.GetAllCurves().Where(c => c.FallsInRange(1.5f, 10f)).ToList();
        curves.ForEach(c => c.Trim(1.5f, 10f, true));
        // Times are milliseconds from the window start at 1.5 s, so PlayAt(0.4f) is clip time 1.9
        // s.
        void PlayAt(float seconds) => curves.ForEach(c => c.EvaluateForView((long)(seconds * 1000)));

        PlayAt(0f);
        Assert.True(effector.IsPlaying());
        // The keyframe at frame 30 (1 s) began 0.5 s before the 1.5 s window start.
        Assert.Equal(0.5f, effector.GetPlaybackTimeFromStart(), 3);
        EngineLoop.Step(0.4f);
        PlayAt(0.4f);
        Assert.Equal(0.9f, effector.GetPlaybackTimeFromStart(), 3);
        EngineLoop.Step(0.2f);
        PlayAt(0.6f);
        // At clip time 2.1 s the keyframe at frame 60 (2 s) has started and takes over, so the
        // audio restarts at 0.1 s.
        Assert.Equal(0.1f, effector.GetPlaybackTimeFromStart(), 3);

        track.SetMute(true);
        Assert.True(effector.audioSource.mute);
        EngineLoop.Step(0.3f);
        track.HandlePlayStopped();
        EngineLoop.Step(0.5f);
        Assert.False(effector.IsPlaying());
        // Playback ran 0.3 s past 0.1 to reach 0.4, then stopped, and the further 0.5 s step left
        // it there.
        Assert.Equal(0.4f, effector.GetPlaybackTimeFromStart(), 3);

        track.SetMute(false);
        // At 2.75 s the target is the frame-60 keyframe, 0.75 s in. The preview plays briefly,
        // stops on its own and ends between 0.85 and 0.9.
        MediaManager.Instance.PlayScrubPreview(track.GetDriverTarget(2.75f));
        Assert.True(effector.IsPlaying());
        RunningStudio.Until(() => !effector.IsPlaying());
        Assert.InRange(effector.GetPlaybackTimeFromStart(), 0.85f, 0.9f);
    }

    [Fact]
    public void MediaPlaysOnHardwareAsTriggerEventAndTellsItsStatus()
    {
        SerialCommsManager manager = SerialCommsManager.Instance;
        SerialController controller = manager.GetDefaultController();
        SerialControllerMetaData meta = manager.controllerMetaData[controller];
        BotAudioEffector effector = AudioEffector("voice", 1f);
        // Before it is enabled for hardware, the effector reports EffectorNotLive.
        Assert.Equal(EffectorStatus.EffectorNotLive, effector.GetEffectorStatus());

        effector.EnablePlayOnHardware();
        Assert.Contains(effector, meta.Effectors);
        // The effector is now listed under the default controller, which isn't connected yet, so
        // the status reads DriverNotLive.
        Assert.Equal(EffectorStatus.DriverNotLive, effector.GetEffectorStatus());

        // The controller is switched to TCP on a free port so that the test board can connect as
        // the device.
        meta.communicationType = SerialCommunicationType.NetworkedSockets;
        meta.networkPort = Studio.Tests.Serial.TestBoard.FreePort();
        manager.AttemptOpenSerialController(controller);
        using TestBoard board = TestBoard.ConnectTcp(meta.networkPort);
        RunningStudio.Until(() => meta.Status == SerialControllerStatus.Connected);
        board.WaitFor(raw => raw.StartsWith("tSYN,"));
        // The test waits for the board's sync message and for at least two logged replies ending
        // in "OK" before it checks the status.
        RunningStudio.Until(() => LogManager.Instance.logMessages.Count(m => m.message.EndsWith("\"OK\"")) >= 2);
        Assert.Equal(EffectorStatus.EffectorNotLive, effector.GetEffectorStatus());

        effector.SetLive(true);
        // Going live sends the board a command that carries the effector's default identifier,
        // myMedia.
        board.WaitFor(raw => raw == "rECTrig,myMedia");
        Assert.Equal(EffectorStatus.LiveAndSynced, effector.GetEffectorStatus());

        // A second media effector keeps the default identifier too.
        BotAudioEffector second = AudioEffector("music", 1f);
        second.EnablePlayOnHardware();
        second.SetLive(true);
        // The second effector still has the same default identifier, so SetLive leaves it not
        // live. Once it is given a unique identifier it goes live.
        Assert.False(second.live);
        Assert.Equal(EffectorStatus.EffectorNotLive, second.GetEffectorStatus());
        second.userSetIdentifier = "music";
        second.SetLive(true);
        board.WaitFor(raw => raw == "rECTrig,music");

        IMovementCurve curve = Track(effector, 30).GetAllCurves().Single();
        curve.TryEnqueueHardwareRequests();
        // The third comma-separated field of the board command is parsed as a time and must lie
        // between 1000 and 3000.
        long time = long.Parse(board.WaitFor(raw => raw.StartsWith("sCT,myMedia,")).Split(',')[2]);
        Assert.InRange(time, 1000, 3000);
        manager.SetLive(false);
        // Turning the serial manager itself off overrides the effector's own live state.
        Assert.Equal(EffectorStatus.MasterNotLive, effector.GetEffectorStatus());

        // Restored with hardware playback on but listed under no driver, it goes to the default one.
        BotAudioEffector restored = AudioEffector("restored", 1f);
        restored.playOnHardware = true;
        // Restoring with playOnHardware set but no driver listing registers the effector with the
        // default controller.
        restored.InitAsRestored();
        Assert.Contains(restored, meta.Effectors);
    }

    [Fact]
    public void MediaCurveGivesTargetsTrimsOffsetsAndConvertsToKeyframes()
    {
        BotAudioEffector effector = AudioEffector("voice", 4f);
        MediaAnimationTrack track = Track(effector, 90);
        MediaMovementCurve curve = (MediaMovementCurve)track.GetAllCurves().Single();
        // Converting the single curve back yields a keyframe at frame 90 (3 s) that spans the full
        // 4 s length.
        MediaKeyframe keyframe = (MediaKeyframe)curve.ConvertToKeyframes(track).Single();
        Assert.Equal((90, 4f), (keyframe.Frame, keyframe.length));
        // 3500 ms is 0.5 s past the keyframe's start at 3 s.
        Assert.Equal(0.5f, ((MediaDriverTarget)curve.GetDriverTargetForPlaybackTimeInMS(3500)).timeFromStart);

        // Window 2-5 s: starts 1 s in and ends with the window; the track is read 2 s later.
        curve.Trim(2f, 5f, true);
        // The curve starts at 3 s, 1 s into a window that begins at 2 s. It would run to 7 s, but
        // it is cut at the 5 s window end, leaving 2000 ms.
        Assert.Equal((1000L, 2000L), (curve.startTimeInMS, curve.durationInMS));
        // 1500 ms in the window is 3.5 s in the clip, 0.5 s into the media.
        Assert.Equal(0.5f, ((MediaDriverTarget)curve.GetDriverTargetForPlaybackTimeInMS(1500)).timeFromStart);

        // Trimmed again, as merging into a running sequence does: the offsets add up.
        curve.Trim(0.5f, 3f, true);
        // In the first window's time the curve runs from 1000 to 3000 ms. Shifting by 500 gives
        // 500 to 2500, so the duration stays 2000 ms.
        Assert.Equal((500L, 2000L), (curve.startTimeInMS, curve.durationInMS));
        MediaDriverTarget target = (MediaDriverTarget)curve.GetDriverTargetForPlaybackTimeInMS(1000);
        // 1000 ms is 1500 in the first window and 3500 in the clip, so the target is again 0.5 s
        // into the frame-90 keyframe.
        Assert.Equal((track.GetKeyframeFromFrame(90), 0.5f), (target.parentKeyframe, target.timeFromStart));
    }

    [Theory]
    [InlineData(0.5f, -1, 0f)]
    [InlineData(1.5f, 30, 0.5f)]
    [InlineData(2.25f, 60, 0.25f)]
    [InlineData(3.75f, -1, 0f)]
    public void MediaTrackTargetIsTheLatestKeyframeStartedWithinItsLength(float playTime, int frame, float timeFromStart)
    {
        // The keyframes start at 1 s and 2 s and each lasts 1.5 s. At 0.5 s none has started. At
        // 3.75 s the last began 1.75 s earlier, past its length, so there is no parent keyframe
        // and the time is 0.
        MediaAnimationTrack track = Track(AudioEffector("voice", 1.5f), 30, 60);
        MediaDriverTarget target = (MediaDriverTarget)track.GetDriverTarget(playTime);
        Assert.Equal(frame, target.parentKeyframe?.Frame ?? -1);
        Assert.Equal(timeFromStart, target.timeFromStart, 3);
    }

    public void Dispose()
    {
        studio.Dispose();
    }
}
