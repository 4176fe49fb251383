/*
 * Keeps frame-indexed keyframe data for the image builder and refreshes it lazily. Callers mark it
 * dirty in one of three ways; LateUpdate then pulls keyframe and selection arrays, plus the clip
 * length, from the data provider and tells the image builder, which reads these public fields, to
 * redraw. SetDataProvider must be called before the first dirty LateUpdate, as it configures the
 * click handler and image builder and supplies the provider.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class ConsolidatedTrackKeyframesView : UIBehaviour
{
    [SerializeField]
    public AnimationKeyframesView parentKeyframesView;
    [SerializeField]
    public float keyframeWidth;
    [SerializeField]
    public float visualSizeOffset;
    [SerializeField]
    public TrackKeyframesClickHandler clickHandler;
    [SerializeField]
    public ConsolidatedTrackKeyframesImageBuilder imageBuilder;
    [SerializeField]
    public UIBoxSelection boxSelection;
    [SerializeField]
    public CanvasGroup invalidCanvasGroup;

    /// <summary>
    /// Indexed by frame; null entries are skipped when drawing, and selected lines up with it by
    /// index.
    /// </summary>
    [HideInInspector]
    public IFrameContainer[] keyframes;
    [HideInInspector]
    public bool[] selected;
    [HideInInspector]
    public int animationLengthInFrames;
    [HideInInspector]
    public float rtWidth;
    [HideInInspector]
    public float xSpacing;
    [HideInInspector]
    public IConsolodatedTrackKeyframesViewDataProvider dataProvider;

    protected bool keyframeDataDirty;
    protected bool selectedOnlyDirty;
    protected bool keyframePositionOnlyDirty;

    private RectTransform _rt;
    private RectTransform rt 
    { 
        get 
        { 
            if (_rt == null)
                _rt = transform as RectTransform;
            return _rt;
        } 
    }

    #region Unity UI Methods

    /// <summary>
    /// Resizing only recomputes rtWidth and xSpacing; the keyframe arrays are left as they are.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        UpdateRTSize();
        UpdateSpacing();
    }
    #endregion

    public void SetDirty()
    {
        keyframeDataDirty = true;
    }

    public void SetSelectionOnlyDirty()
    {
        selectedOnlyDirty = true;
    }

    public void SetPositionOnlyDirty()
    {
        keyframePositionOnlyDirty = true;
    }

    public virtual void SetDataProvider(IConsolodatedTrackKeyframesViewDataProvider dataProvider)
    {
        clickHandler.Configure(this);
        clickHandler.nextPassDownInteractionHandler = boxSelection;
        imageBuilder.Configure(this);

        this.dataProvider = dataProvider;

        SetDirty();
    }

    public virtual void Dispose()
    {
        clickHandler.Dispose();
    }

    /// <summary>
    /// A full data refresh wins over the narrower flags and clears them all, since it already
    /// rereads everything; only one branch runs per frame, so a selection flag set alongside a
    /// position flag runs first and the position refresh waits a frame.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (keyframeDataDirty)
        {
            keyframes = dataProvider.GetFrameContainersAtFrameIndexes(this);
            selected = dataProvider.GetSelectedFramesAtFrameIndexes(this);
            animationLengthInFrames = dataProvider.GetFrameDurration();
            UpdateRTSize();
            UpdateSpacing();
            imageBuilder.SetDirty();
            RebuildOthers();
            keyframeDataDirty = false;
            selectedOnlyDirty = false;
            keyframePositionOnlyDirty = false;
        }
        else if (selectedOnlyDirty)
        {
            selected = dataProvider.GetSelectedFramesAtFrameIndexes(this);
            imageBuilder.SetDirty();
            RebuildOthers();
            selectedOnlyDirty = false;
        }
        else if (keyframePositionOnlyDirty)
        {
            keyframes = dataProvider.GetFrameContainersAtFrameIndexes(this);
            selected = dataProvider.GetSelectedFramesAtFrameIndexes(this);
            imageBuilder.SetDirty();
            RebuildOthers();
            keyframePositionOnlyDirty = false;
        }
    }

    protected virtual void RebuildOthers()
    {

    }

    void UpdateSpacing()
    {
        // Pixels per frame: a 600 wide rect over 120 frames gives 5.
        xSpacing = rtWidth / animationLengthInFrames;
    }

    void UpdateRTSize()
    {
        rtWidth = rt.rect.width;
    }

    public void SetYPos(float yPos)
    {
        rt.anchoredPosition = new Vector2(0f, yPos);
    }

    public void SetInvalid(bool valid)
    {
        // The canvas group is optional here; the click handler is not.
        if (invalidCanvasGroup != null)
        {
            invalidCanvasGroup.alpha = valid ? 1f : 0.4f;
        }
        clickHandler.LockInteraction(!valid);
    }

    public void SetExpanded(bool isExpanded)
    {

    }
}
