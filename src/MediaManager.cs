using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the project's media effectors and plays the short previews of scrubbing.
/// </summary>
public class MediaManager : MonoBehaviour
{
    #region SingeltonPatter
    private static MediaManager _instance;
    public static MediaManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MediaManager>();
            }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// How long a scrub preview plays, in seconds.
    /// </summary>
    const float scrubPreviewDuration = 0.1f;

    public List<BotMediaEffector> mediaEffectors = new List<BotMediaEffector>();

    /// <summary>
    /// The preview each effector is playing; a new preview of the same effector replaces it.
    /// </summary>
    private Dictionary<BotMediaEffector, Coroutine> scrubPreviews = new Dictionary<BotMediaEffector, Coroutine>();

    public List<BotMediaEffector> GetAllMediaEffectors()
    {
        return mediaEffectors;
    }

    public BotMediaEffector GetMediaEffectorForPath(MediaPath path)
    {
        return mediaEffectors.Find(effector => effector.mediaPath.path == path.path);
    }

    /// <summary>
    /// Plays the media of a target briefly from its time into the keyframe, so scrubbing is heard;
    /// a target with no keyframe plays nothing.
    /// </summary>
    public void PlayScrubPreview(IAnimatableDriverTarget target)
    {
        MediaDriverTarget mediaTarget = target as MediaDriverTarget;
        if (mediaTarget.parentKeyframe == null)
        {
            return;
        }
        BotMediaEffector effector = mediaTarget.GetAnimatableDriver().GetAnimatable() as BotMediaEffector;
        if (scrubPreviews.TryGetValue(effector, out Coroutine running))
        {
            StopCoroutine(running);
        }
        scrubPreviews[effector] = StartCoroutine(ScrubPreview(effector, mediaTarget.timeFromStart));
    }

    private IEnumerator ScrubPreview(BotMediaEffector effector, float timeFromStart)
    {
        effector.SetPlaybackOffsetFromStart(timeFromStart);
        effector.Play();
        yield return new WaitForSeconds(scrubPreviewDuration);
        effector.Pause();
        scrubPreviews.Remove(effector);
    }
}
