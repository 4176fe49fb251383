/*
 * Plays an audio media track through one AudioSource: play, pause, seek and playback time go
 * straight to that source, and Destroy removes its GameObject.
 */
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// An audio media track, played through an AudioSource that holds the file's clip.
/// </summary>
public class BotAudioEffector : BotMediaEffector
{
    [JsonIgnore] public AudioSource audioSource;

    public BotAudioEffector(AudioSource audioSource, MediaPath path) : base(path)
    {
        this.audioSource = audioSource;
        // Read at build time, so the source must already hold its clip.
        length = audioSource.clip.length;
        botMediaAnimatableDriver = new BotMediaAnimatableDriver(this);
    }

    public override float GetPlaybackTimeFromStart()
    {
        return audioSource.time;
    }

    public override void Pause()
    {
        audioSource.Pause();
    }

    public override void Play()
    {
        audioSource.Play();
    }

    public override void SetPlaybackOffsetFromStart(float offset)
    {
        // The offset is in seconds from the clip's start; the driver sets it when a new media
        // keyframe begins.
        audioSource.time = offset;
    }

    public override AudioSource GetAudioSource()
    {
        return audioSource;
    }

    public override bool IsPlaying()
    {
        return audioSource.isPlaying;
    }

    public override void Destroy()
    {
        Object.Destroy(audioSource.gameObject);
    }
}
