/*
 * Checks video media effectors. One test plays a video track the way the player does and checks
 * per-keyframe restarts, pausing and muting. The other checks how an effector hands its render
 * texture and size reports to a player and releases them when players are swapped. Players are
 * built from a one-line file of width, height, 30 and frame count, attached to a GameObject that
 * carries a VideoPlayer, an AudioSource and the playback component. The Engine collection keeps
 * these tests from running alongside others that share the media manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

[Collection("Engine")]
public class VideoTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();

    /// <summary>
    /// A video player for a video file of the stand-in's plain format, as importing makes one.
    /// </summary>
    private static VideoPlaybackMonobehaviour Player(int width, int height, int frames)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "clip.mp4");
        // With 150 frames the effector reports a 5 s length, so the frames are read at 30 a
        // second.
        File.WriteAllText(path, $"{width} {height} 30 {frames}\n");
        GameObject video = new GameObject("clip", typeof(VideoPlayer), typeof(AudioSource), typeof(VideoPlaybackMonobehaviour));
        video.GetComponent<VideoPlayer>().url = path;
        // The player is prepared before it is returned, so tests can use its size and length at
        // once.
        video.GetComponent<VideoPlayer>().Prepare();
        return video.GetComponent<VideoPlaybackMonobehaviour>();
    }

    [Fact]
    public void VideoTrackStartsEachKeyframeAtItsTargetTimePausesAndMutes()
    {
        VideoPlaybackMonobehaviour playback = Player(640, 360, 90);
        BotVideoEffector effector = new BotVideoEffector(playback, new MediaPath("clip.mp4"));
        MediaManager.Instance.mediaEffectors.Add(effector);
        BotAnimationClip clip = new BotAnimationClip(30, 300);
        MediaAnimationTrack track = (MediaAnimationTrack)effector.CreateNewTrack(clip);
        // Both keyframes last 3 s, so the first is still running when the second starts at 2 s.
        track.AddKeyframes(new List<BotKeyframe> { new MediaKeyframe(track, 30, 3f), new MediaKeyframe(track, 60, 3f) });

        // The view shows the frame at 1.2 s, then the clip plays from 1.5 s: 0.5 s into the first key.
        (effector.GetAnimatableDriver() as BotVideoAnimatableDriver).ExpressScrub(track.GetDriverTarget(1.2f));
        List<IMovementCurve> curves = track.GetAllCurves().Where(c => c.FallsInRange(1.5f, 10f)).ToList();
        curves.ForEach(c => c.Trim(1.5f, 10f, true));
        void PlayAt(float seconds) => curves.ForEach(c => c.EvaluateForView((long)(seconds * 1000)));

        PlayAt(0f);
        Assert.True(effector.IsPlaying());
        Assert.Equal(0.5f, effector.GetPlaybackTimeFromStart(), 3);
        // By the first evaluation, display has been resumed twice for this effector.
        Assert.Equal(2, studio.Events.OfType<UIEvent_VideoEffectorResumeDisplay>().Count(e => e.videoEffector == effector));
        EngineLoop.Step(0.4f);
        PlayAt(0.4f);
        Assert.Equal(0.9f, effector.GetPlaybackTimeFromStart(), 3);
        EngineLoop.Step(0.2f);
        PlayAt(0.6f);
        // At clip time 2.1 s the frame-60 keyframe has started, and the latest started keyframe
        // wins even though the first is still within its 3 s.
        Assert.Equal(0.1f, effector.GetPlaybackTimeFromStart(), 3);

        track.SetMute(true);
        Assert.True(playback.audioSource.mute);
        EngineLoop.Step(0.3f);
        track.HandlePlayStopped();
        EngineLoop.Step(0.5f);
        Assert.False(effector.IsPlaying());
        // Time moved 0.3 s from 0.1 to 0.4 and then held through the 0.5 s step after the stop.
        Assert.Equal(0.4f, effector.GetPlaybackTimeFromStart(), 3);
    }

    [Fact]
    public void VideoEffectorReportsSizeKeepsOneTextureAndSwapsPlayers()
    {
        BotVideoEffector effector = new BotVideoEffector();
        List<Vector2Int> reported = new List<Vector2Int>();
        // Without a player, the effector returns a 1080×720 size and keeps the callback for later
        // size reports.
        Assert.Equal(new Vector2Int(1080, 720), effector.GetVideoSize(reported.Add));
        RenderTexture texture = new RenderTexture(1080, 720, 32);
        effector.SetRenderTexture(texture, false);

        VideoPlaybackMonobehaviour first = Player(640, 360, 90);
        // The first player gets the effector's texture, and its 640×360 size is reported exactly
        // once.
        Assert.False(effector.UpdateVideoPlayer(first, new MediaPath("clip.mp4"), false, ""));
        Assert.Equal(new Vector2Int(640, 360), reported.Single());
        Assert.Same(texture, first.GetRenderTexture());
        Assert.Same(texture, effector.GetExistingTexture());

        first.Play();
        // Swapping in a new player stops the old one and drops the effector's texture.
        Assert.False(effector.UpdateVideoPlayer(Player(320, 240, 90), new MediaPath("clip.mp4"), false, ""));
        Assert.False(first.IsPlaying());
        Assert.Null(effector.GetExistingTexture());
        // The first two updates return false. This third one, with 150 frames instead of 90,
        // returns true, and the length becomes 5 s.
        Assert.True(effector.UpdateVideoPlayer(Player(320, 240, 150), new MediaPath("clip.mp4"), false, ""));
        Assert.Equal(5f, effector.length);
        Assert.Equal(new Vector2Int(320, 240), reported.Last());
    }

    public void Dispose()
    {
        studio.Dispose();
    }
}
