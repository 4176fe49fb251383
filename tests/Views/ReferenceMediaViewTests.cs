/*
 * Checks that a reference media part shows the right video on its image, sized to that video and
 * faded as the video changes or pauses. The Video helper writes a video file into a fresh temp
 * directory, prepares a player on it, registers the effector with the MediaManager and adds the
 * effector's track to the clip. The test then switches the target effector, the display type, the
 * pause state and the mode by sending events, and steps the engine so the fades can finish.
 */
using System;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

[Collection("Engine")]
public class ReferenceMediaViewTests : IDisposable
{
    /// <summary>
    /// Each test gets its own RunningStudio, which Dispose tears down.
    /// </summary>
    private readonly RunningStudio studio = new RunningStudio();

    public void Dispose()
    {
        studio.Dispose();
    }

    /// <summary>
    /// A video effector on a player of a video file of the stand-in's plain format, with a track
    /// in the clip.
    /// </summary>
    private static BotVideoEffector Video(BotAnimationClip clip, int width, int height)
    {
        // A new temp subdirectory per call keeps two videos in one test from writing the same
        // clip.mp4.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "clip.mp4");
        // The width and height written here are the sizes the view is later expected to take.
        File.WriteAllText(path, $"{width} {height} 30 90\n");
        GameObject video = new GameObject("clip", typeof(VideoPlayer), typeof(AudioSource), typeof(VideoPlaybackMonobehaviour));
        video.GetComponent<VideoPlayer>().url = path;
        video.GetComponent<VideoPlayer>().Prepare();
        BotVideoEffector effector = new BotVideoEffector(video.GetComponent<VideoPlaybackMonobehaviour>(), new MediaPath("clip.mp4"));
        MediaManager.Instance.mediaEffectors.Add(effector);
        clip.AddTrack(effector.CreateNewTrack(clip));
        return effector;
    }

    [Fact]
    public void ShowsFirstOrTargetVideoAtItsSizeFadesToNewFreezesOnUserPauseAndShowsPlaceholderInConfigure()
    {
        BotAnimationClip clip = new BotAnimationClip(30, 300);
        BotVideoEffector first = Video(clip, 640, 360);
        BotVideoEffector second = Video(clip, 320, 240);
        AnimationManager.Instance.SelectAnimationClip(clip);
        EventsManager.Instance.SendEvent(new UIEvent_SetModeAnimate());
        var media = new ReferenceMedia("Reference");
        PartDepot.Instance.AddPart(media, true);
        RawImage image = media.partView.GetComponentInChildren<RawImage>();
        // Stepping 0.3 s gives the fade-in time to reach full alpha.
        EngineLoop.Step(0.3f);
        // With no chosen media track it shows the first video track.
        Assert.Null(media.targetMediaEffector);
        Assert.Same(first.GetExistingTexture(), image.texture);
        Assert.Equal(new Vector2(640f, 360f), (image.transform.parent as RectTransform).sizeDelta);
        Assert.Equal(1f, image.color.a);

        // Changing targetMediaEffector alone has no effect until the clip-selected event makes the
        // view read it again.
        media.targetMediaEffector = second;
        EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipSelected());
        EngineLoop.Step(0.3f);
        // The first video's texture is released before the second is shown, and the resize and
        // fade-in only finish on the following step.
        Assert.Null(first.GetExistingTexture());
        Assert.Same(second.GetExistingTexture(), image.texture);
        EngineLoop.Step(0.3f);
        Assert.Equal(new Vector2(320f, 240f), (image.transform.parent as RectTransform).sizeDelta);
        Assert.Equal(1f, image.color.a);

        media.displayType = ReferenceMedia.DisplayType.FixedInScene;
        EventsManager.Instance.SendEvent(new UIEvent_ReferenceMediaDisplayTypeChanged(media));
        Assert.False(media.partView.GetComponentInChildren<StudioBillboard>().enabled);

        // A user pause freezes the frame; a later pause of the video fades it out.
        AnimationManager.Instance.animationPlayer.RequestPause();
        EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorPauseDisplay(second));
        EngineLoop.Step(0.3f);
        Assert.Equal(1f, image.color.a);
        EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorPauseDisplay(second));
        EngineLoop.Step(0.3f);
        Assert.Equal(0f, image.color.a);

        // Back in the configure view it clears the video and shows its placeholder size.
        EventsManager.Instance.SendEvent(new UIEvent_SetModeConfigure());
        EngineLoop.Step(0.3f);
        Assert.Null(second.GetExistingTexture());
        // With no video in configure mode, the frame and the collider take the 1080 by 720
        // placeholder size, and the collider is 10 deep.
        Assert.Equal(new Vector2(1080f, 720f), (image.transform.parent as RectTransform).sizeDelta);
        Assert.Equal(new Vector3(1080f, 720f, 10f), media.partView.GetComponentInChildren<BoxCollider>().size);
    }
}
