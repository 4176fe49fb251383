/*
 * Prefab behaviour that shows a video effector's output on a canvas image, together with a
 * selection highlight and optional billboarding. UpdateVideo switches targets through fades.
 * Clearing fades the image out, and a waiting effector is set only after that fade completes.
 * FinishSetVideo then sizes the canvas and collider to the video and fades the image in. vidSet
 * records whether the current target was set without error, so a repeated request for the same
 * effector is skipped only after a successful set.
 */
using DG.Tweening;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;

public class ReferenceMediaViewPrefab : MonoBehaviour
{
    [SerializeField] Canvas canvas;
    [SerializeField] RawImage image;
    [SerializeField] TransitionableObject selection;
    [SerializeField] StudioBillboard billboard;

    RenderTexture renderTexture;
    ReferenceMedia referenceMedia;
    public BotVideoEffector targetVideoEffector;

    bool vidSet = false;

    public void Configure(ReferenceMedia referenceMedia)
    {
        this.referenceMedia = referenceMedia;

        UpdateVideo(referenceMedia.targetMediaEffector as BotVideoEffector);

        // The image starts fully transparent on a default 1080 × 720 canvas, and the part view's
        // collider is sized to match.
        image.color = new Color(1f, 1f, 1f, 0f);
        (canvas.transform as RectTransform).sizeDelta = new Vector2(1080f, 720f);
        (referenceMedia.partView as ReferenceMediaView).UpdateColliderSize((canvas.transform as RectTransform).sizeDelta);

        billboard.enabled = referenceMedia.displayType == ReferenceMedia.DisplayType.BillboardInScene;
    }

    public void UpdateVideo(BotVideoEffector videoEffector)
    {
        // After an error, vidSet is false, so a repeat request for the same effector clears and
        // sets it again.
        if(targetVideoEffector == videoEffector && vidSet)
        {
            return;
        }

        // A null effector fades the image out and returns the canvas and collider to 1080 × 720.
        if(videoEffector == null)
        {
            ClearVideo(null);
            
            (canvas.transform as RectTransform).DOSizeDelta(new Vector2(1080, 720), 0.25f);
            (referenceMedia.partView as ReferenceMediaView).UpdateColliderSize(new Vector2(1080f, 720f));

            return;
        }

        // Switching from one effector to another waits for the fade-out before FinishSetVideo runs
        // for the new one.
        if (targetVideoEffector != null)
        {
            ClearVideo(videoEffector);
            return;
        }

        FinishSetVideo(videoEffector);
    }

    private void ClearVideo(BotVideoEffector newVideoToSetOnClearComplete)
    {
        // The old effector is kept in a local so its render texture can be cleared after the fade.
        // targetVideoEffector is nulled straight away, so the view counts as empty during the
        // fade.
        vidSet = false;
        if (targetVideoEffector == null)
        {
            return;
        }

        BotVideoEffector oldVideoEffector = targetVideoEffector;
        image.DOFade(0f, 0.25f).OnComplete(() => 
        {
            if (oldVideoEffector != null)
            {
                oldVideoEffector.ClearRenderTexture();
            }
                
            if (newVideoToSetOnClearComplete != null)
            {
                FinishSetVideo(newVideoToSetOnClearComplete);
            }
        });

        targetVideoEffector = null;
    }

    private void FinishSetVideo(BotVideoEffector newTarget)
    {
        targetVideoEffector = newTarget;

        // UpdateVideoSize is passed as a callback and also applied to the returned size now. It
        // does nothing while targetVideoEffector is null.
        Vector2Int size = newTarget.GetVideoSize(UpdateVideoSize);
        UpdateVideoSize(size);

        image.DOFade(1f, 0.25f);

        if (newTarget.hasError)
        {
            vidSet = false;
        }
        else
        {
            vidSet = true;
        }
    }

    public void UpdateVideoSize(Vector2Int vidSize)
    {
        if(targetVideoEffector != null)
        {
            (canvas.transform as RectTransform).DOSizeDelta(vidSize, 0.25f);
            (referenceMedia.partView as ReferenceMediaView).UpdateColliderSize(vidSize);

            RenderTexture existingTexture = targetVideoEffector.GetExistingTexture();
            // The effector's existing texture is reused when its size matches exactly; otherwise a
            // new texture with a 32-bit depth buffer is created.
            if (existingTexture != null && existingTexture.width == vidSize.x && existingTexture.height == vidSize.y)
            {
                image.texture = existingTexture;
            }
            else
            {
                renderTexture = new RenderTexture(vidSize.x, vidSize.y, 32);
                image.texture = renderTexture;

                bool usedForKeyframe = false;
                // usedForKeyframe becomes true only in animate mode, and only when a target at the
                // selected playtime belongs to this effector, is a MediaDriverTarget and has a
                // parent keyframe.
                if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
                {
                    List<IAnimatableDriverTarget> targets = AnimationManager.Instance.selectedAnimationClip.GetTargetsForPlaytime((float)AnimationManager.Instance.SelectedFrame / AnimationManager.Instance.selectedAnimationClip.FPS);
                    foreach(var target in targets)
                    {
                        if(target.GetAnimatableDriver().GetAnimatable() == targetVideoEffector)
                        if (target is MediaDriverTarget mediaTarget)
                        {
                            if (mediaTarget.parentKeyframe != null)
                            {
                                usedForKeyframe = true;
                            }
                        }
                    }
                }

                targetVideoEffector.SetRenderTexture(renderTexture, usedForKeyframe);
            }
        }
    }

    public void SetSelected()
    {
        selection.Show();
    }

    public void SetUnselected()
    {
        selection.IgnoreNextSetInactive();
        selection.Hide();
    }

    public void PauseView()
    {
        image.DOFade(0f, 0.25f);
    }

    public void ResumeView()
    {
        image.DOFade(1f, 0.25f);
    }

    public void UpdateViewType()
    {
        billboard.enabled = referenceMedia.displayType == ReferenceMedia.DisplayType.BillboardInScene;

        // Turning billboarding off resets the local rotation, so the media does not keep its last
        // facing direction.
        if (!billboard.enabled)
        {
            transform.localRotation = Quaternion.identity;
        }
    }
}
