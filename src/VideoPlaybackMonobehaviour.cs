using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// One video file's player: the engine's video player on the same object, which plays into a
/// render texture, with its sound through the object's AudioSource.
/// </summary>
public class VideoPlaybackMonobehaviour : MonoBehaviour
{
    private VideoPlayer videoPlayer;
    public AudioSource audioSource;

    void Awake()
    {
        videoPlayer = GetComponent<VideoPlayer>();
        audioSource = GetComponent<AudioSource>();
    }

    public void Play()
    {
        videoPlayer.Play();
    }

    public void Pause()
    {
        videoPlayer.Pause();
    }

    public bool IsPlaying()
    {
        return videoPlayer.isPlaying;
    }

    public float GetCurrentVideoTime()
    {
        return (float)videoPlayer.time;
    }

    public void SetTime(float time)
    {
        videoPlayer.time = time;
    }

    public float GetLength()
    {
        return (float)videoPlayer.length;
    }

    /// <summary>
    /// The video's frame size, zero until the player has read the file.
    /// </summary>
    public Vector2Int GetVideoSize()
    {
        return new Vector2Int((int)videoPlayer.width, (int)videoPlayer.height);
    }

    public void SetMuted(bool muted)
    {
        audioSource.mute = muted;
    }

    /// <summary>
    /// forceUpdate draws the frame at the current time into the new texture now; otherwise it
    /// gets its first frame when the video next plays.
    /// </summary>
    public void SetRenderTexture(RenderTexture renderTexture, bool forceUpdate)
    {
        videoPlayer.targetTexture = renderTexture;
        if (forceUpdate)
        {
            videoPlayer.frame = videoPlayer.frame;
        }
    }

    public RenderTexture GetRenderTexture()
    {
        return videoPlayer.targetTexture;
    }

    /// <summary>
    /// The player no longer draws into its texture.
    /// </summary>
    public void ClearRenderTexture()
    {
        videoPlayer.targetTexture = null;
    }

    /// <summary>
    /// Stops the player and takes it back to the start, for when another player replaces it.
    /// </summary>
    public void Reset()
    {
        videoPlayer.Stop();
    }

    public void Destroy()
    {
        Object.Destroy(gameObject);
    }
}
