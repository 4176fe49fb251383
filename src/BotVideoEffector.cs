/*
 * Video form of the media effector, wrapping a VideoPlaybackMonobehaviour. UpdateVideoPlayer
 * attaches a player, resets the previous one when it is replaced, and applies a render texture
 * cached before any player existed. It also refreshes length, tells the size listener and stores
 * the error state. Size and texture queries fall back to defaults or the cache while no player is
 * attached.
 */
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using Newtonsoft.Json;
using JalveVio.Bottango.Serialization;
using UnityEngine;
using BotTangoSerial;

public class BotVideoEffector : BotMediaEffector
{
    /// <summary>
    /// Not serialized, so after restore a player has to be attached again through
    /// UpdateVideoPlayer.
    /// </summary>
    [JsonIgnore] public VideoPlaybackMonobehaviour videoPlayback;

    const int defaultWidth = 1080;
    const int defaultHeight = 720;

    private Action<Vector2Int> onVideoSizeUpdated;

    /// <summary>
    /// Holds a render texture requested before any player was attached; UpdateVideoPlayer applies
    /// it once and then clears it.
    /// </summary>
    private RenderTexture cachedRenderTexture = null;
    private bool cachedForceUpdate;

    public BotVideoEffector(VideoPlaybackMonobehaviour videoPlayback, MediaPath path) : base(path)
    {
        botMediaAnimatableDriver = new BotVideoAnimatableDriver(this);
        UpdateVideoPlayer(videoPlayback, mediaPath, false, "");
    }

    public BotVideoEffector()
    {
    }

    public override void InitAsRestored()
    {
        // A restored effector comes through the parameterless constructor, so the driver is built
        // here before the base restore runs.
        if (botMediaAnimatableDriver == null)
        {
            botMediaAnimatableDriver = new BotVideoAnimatableDriver(this);
        }
        base.InitAsRestored();
    }

    //returns true if lengths have changed
    public bool UpdateVideoPlayer(VideoPlaybackMonobehaviour videoPlayback, MediaPath mediaPath, bool hasError, string errorString)
    {
        this.mediaPath = mediaPath;
        bool lengthsChanged = false;
        if (this.videoPlayback != null)
        {
            // Compares the new player's length with the old one; attaching the first player
            // reports false. For example, lengths of 10.0 and 12.5 give true.
            lengthsChanged = !Mathf.Approximately(videoPlayback.GetLength(), this.videoPlayback.GetLength());
            if (videoPlayback != this.videoPlayback)
            {
                // The old player is reset only when it is a different object from the new one.
                this.videoPlayback.Reset();
            }
        }
        this.videoPlayback = videoPlayback;

        if (cachedRenderTexture != null)
        {
            this.videoPlayback.SetRenderTexture(cachedRenderTexture, cachedForceUpdate);
            cachedRenderTexture = null;
        }

        length = this.videoPlayback.GetLength();
        if(onVideoSizeUpdated != null)
        {
            // The listener gets the size of the player just attached.
            onVideoSizeUpdated(videoPlayback.GetVideoSize());
        }

        this.hasError = hasError;
        this.errorString = errorString;
        return lengthsChanged;
    }

    public override float GetPlaybackTimeFromStart()
    {
        return videoPlayback.GetCurrentVideoTime();
    }

    /// <summary>
    /// Once set, the driver methods skip seeking and playing until UpdateVideoPlayer passes
    /// hasError false.
    /// </summary>
    public void RecieveErrorOnVideo(string error)
    {
        hasError = true;
        errorString = error;
    }

    public override void Pause()
    {
        videoPlayback.Pause();
        return;
    }
    public override void Play()
    {
        videoPlayback.Play();
        return;
    }
    public override bool IsPlaying()
    {
        return videoPlayback.IsPlaying();
    }

    public override void SetPlaybackOffsetFromStart(float time)
    {
        videoPlayback.SetTime(time);
    }

    public Vector2Int GetVideoSize(Action<Vector2Int> onVideoSizeUpdated)
    {
        if (onVideoSizeUpdated != null)
        {
            // A callback is taken off before it is added, so asking again with the same callback
            // keeps it once.
            this.onVideoSizeUpdated -= onVideoSizeUpdated;
            this.onVideoSizeUpdated += onVideoSizeUpdated;
        }

        if (videoPlayback == null)
        {
            // With no player attached the size is 1080 by 720.
            return new Vector2Int(defaultWidth, defaultHeight);
        }
        return videoPlayback.GetVideoSize();
    }

    public void SetRenderTexture(RenderTexture renderTexture, bool forceUpdateRender)
    {
        if (videoPlayback == null)
        {
            cachedRenderTexture = renderTexture;
            cachedForceUpdate = forceUpdateRender;
            return;
        }
        videoPlayback.SetRenderTexture(renderTexture, forceUpdateRender);
    }

    public RenderTexture GetExistingTexture()
    {
        // A cached texture has not yet reached any player, so it is returned ahead of asking the
        // player.
        if (cachedRenderTexture != null)
        {
            return cachedRenderTexture;
        }

        if (videoPlayback == null)
        {
            return null;
        }
        return videoPlayback.GetRenderTexture();
    }

    public void ClearRenderTexture()
    {
        videoPlayback.ClearRenderTexture();
        return;
    }

    public override void Destroy()
    {
        videoPlayback.Destroy();
    }

    public void UpdateMediaPath(MediaPath newPath)
    {
        // When the path is unchanged by ==, the length is not read again.
        if (mediaPath == newPath)
        {
            return;
        }
        mediaPath = newPath;
        length = videoPlayback.GetLength();
    }

    public override AudioSource GetAudioSource()
    {
        return videoPlayback.audioSource;
    }
}
