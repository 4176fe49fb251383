/*
 * Draws the bar that shows how long a media keyframe plays, from its own position to where its
 * media ends, cut short at the next keyframe or at the clip's end, and fills it with the waveform.
 * Pointer and drag input on the bar is passed to the track's click handler, and a destroy request
 * made during a drag waits until the drag ends.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class MediaKeyframeAccessoryObject : MonoBehaviour, IConsolidatedTrackKeyframesImageBuilderAccessoryObject, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private WaveformImageView waveformImageView;
    [SerializeField] private TimeStampView timeStampView;
    [SerializeField] private TrackKeyframesClickHandler clickHandler;

    [SerializeField] private float startSizeY;
    [SerializeField] private float expandedSizeY;

    private RectTransform rt;
    private IFrameContainer kf;

    private bool isDragHandler;
    private bool destroyOnDragEnd;

    /// <summary>
    /// Destroying the object mid-drag would stop OnEndDrag from reaching the click handler, so the
    /// request is held until OnEndDrag runs.
    /// </summary>
    public void Destroy()
    {
        if (isDragHandler)
        {
            destroyOnDragEnd = true;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// A null kf hides the bar. The width runs from xPos to the end position, and a media effector
    /// with an error counts as zero media length, so the bar ends at the keyframe's own playtime.
    /// </summary>
    public void SetView(IFrameContainer kf, IFrameContainer nextFrame, float xPos, float distanceInContainerBetweenFrames, IConsolodatedTrackKeyframesViewDataProvider dataProvider)
    {
        if(rt == null)
            rt = transform as RectTransform;
        if (kf == null)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
 
        this.kf = kf;
        BotKeyframe botKF = kf as BotKeyframe;
        var mediaKF = kf as MediaKeyframe;
        float FPS = botKF.animationTrack.parentClip.FPS;
        var length = mediaKF.length;
        if ((botKF.animationTrack.GetAnimatableDriver().GetAnimatable() as BotMediaEffector).hasError)
        {
            length = 0f;
        }
        var totalTime = botKF.Frame / FPS + length;
        float posX;
        if (nextFrame == null)
        {
            // With no next keyframe, the end is clamped to the clip's last frame.
            var maxX = timeStampView.GetRectTransformPositionFromFrame(botKF.animationTrack.parentClip.durationInFrames);
            var originalStartPos = timeStampView.GetRectTransformPositionFromPlaytime(totalTime, true);

            if (maxX < originalStartPos)
            {
                posX = maxX;
            }
            else
            {
                posX = originalStartPos;
            }
        }
        else
        {
            // Example: at 30 FPS, a keyframe at frame 60 with 3 s of media ends at 5 s. A next
            // keyframe at frame 120 sits at 4 s, so maxTime is -1 and the bar stops at that
            // keyframe.
            var maxTime = nextFrame.Frame / FPS - totalTime;
            if (maxTime < 0)
            {
                posX = timeStampView.GetRectTransformPositionFromFrame(nextFrame.Frame);
            }
            else
            {
                posX = timeStampView.GetRectTransformPositionFromPlaytime(totalTime, true);
            }
        }

        rt.anchoredPosition = new Vector2(xPos, rt.anchoredPosition.y);
        rt.sizeDelta = new Vector2(posX - xPos, rt.sizeDelta.y);

        var mediaFX = (botKF.animationTrack.animatable as BotMediaEffector);
        if(!mediaFX.hasError)
        {
            waveformImageView.SetData(botKF.animationTrack.animatable as BotMediaEffector, mediaKF);
        }
    }

    public void SetExpanded(bool isExpanded)
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {
        clickHandler.HandlePointerDownOnFrame(kf, eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragHandler = true;
        clickHandler.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        clickHandler.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragHandler = false;
        clickHandler.OnEndDrag(eventData);
        if (destroyOnDragEnd)
        {
            Destroy(gameObject);
        }
    }
}
