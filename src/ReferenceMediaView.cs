/*
 * Scene view for a reference media part. It instantiates the media model prefab, gives it a box
 * collider and forwards mode, clip, track and playback events to the prefab's
 * ReferenceMediaViewPrefab. In animate mode it searches the selected clip's tracks for the video
 * effector to show. When keyframes on that effector's track change, it scrubs the video driver to
 * the selected frame. The animationWasUserPaused flag lets a user pause stop the next
 * pause-display fade.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class ReferenceMediaView : PartView
{
    BoxCollider boxCollider;
    ReferenceMediaViewPrefab mediaView;
    ReferenceMedia referenceMedia;
    bool animationWasUserPaused = false;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        GameObject referenceMediaModelObj = GameObject.Instantiate(partSerializationDepot.referenceMediaModelPrefab, modelParent.transform);
        // The collider must exist before mediaView.Configure, because that call resizes it through
        // UpdateColliderSize.
        boxCollider = referenceMediaModelObj.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(1f, 1f, 1f);
        partColliders = new List<Collider> { boxCollider };

        mediaView = referenceMediaModelObj.GetComponent<ReferenceMediaViewPrefab>();

        mediaView.Configure(part as ReferenceMedia);
        referenceMedia = part as ReferenceMedia;

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            UpdateTargetVideoEffector();
        }
    }

    public override float GetZoomScale()
    {
        // Zoom and scale both follow Size.x only. UpdateViewSize applies it to all three axes, so
        // a size of 2 gives a scale of (2, 2, 2).
        return part.Size.x;
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    protected override bool CanChangeSize()
    {
        return true;
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        modelParent.transform.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);
    }

    public override bool HasUserFacingColor()
    {
        return false;
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        mediaView.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        mediaView.SetUnselected();
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        // Entering animate mode clears the pause flag and picks a video. Configure mode drops the
        // video.
        if (baseEvent is UIEvent_SetModeAnimate)
        {
            animationWasUserPaused = false;
            UpdateTargetVideoEffector();
        }
        else if (baseEvent is UIEvent_SetModeConfigure)
        {
            mediaView.UpdateVideo(null);
            animationWasUserPaused = false;
        }
        else if (baseEvent is UIEvent_BotAnimationClipSelected ||
                 baseEvent is UIEvent_AnimationTrackCreated ||
                 baseEvent is UIEvent_AnimationTracksRemoved)
        {
            UpdateTargetVideoEffector();
        }
        else if (baseEvent is UIEvent_AnimationPauseRequested)
        {
            // A user pause sets the flag so the next pause-display event does not fade the image.
            // That event clears the flag whether or not it matched this video.
            animationWasUserPaused = true;
        }
        else if (baseEvent is UIEvent_VideoEffectorPauseDisplay pauseEvent)
        {
            if (!animationWasUserPaused && pauseEvent.videoEffector == mediaView.targetVideoEffector)
            {
                mediaView.PauseView();
            }
            animationWasUserPaused = false;
        }
        else if (baseEvent is UIEvent_VideoEffectorResumeDisplay resumeEvent)
        {
            if (resumeEvent.videoEffector == mediaView.targetVideoEffector)
            {
                mediaView.ResumeView();
            }
        }
        else if (baseEvent is UIEvent_AnimationKeyframesAddedToTrack addKeyframeEvent)
        {
            // Keyframe additions, changes and removals all scrub the video, but only for tracks of
            // the video currently shown.
            CheckIfUpdateTimeOnVideo(addKeyframeEvent.animationTrack);
        }
        else if (baseEvent is UIEvent_AnimationKeyframesChanged changedKeyframeEvent)
        {
            CheckIfUpdateTimeOnVideo(changedKeyframeEvent.animationTrack);
        }
        else if (baseEvent is UIEvent_AnimationKeyframesRemovedFromTrack removedKeyframesEvent)
        {
            CheckIfUpdateTimeOnVideo(removedKeyframesEvent.animationTrack);
        }
        else if (baseEvent is UIEvent_ReferenceMediaDisplayTypeChanged displayChangedEvent)
        {
            if (displayChangedEvent.referenceMedia == referenceMedia)
            {
                mediaView.UpdateViewType();
            }
        }
    }

    public void UpdateColliderSize(Vector2 videoSize)
    {
        // The collider matches the video's pixel size in x and y with a fixed depth of 10, so a
        // 1920 × 1080 video gives 1920 × 1080 × 10.
        boxCollider.size = new Vector3(videoSize.x, videoSize.y, 10f);
    }

    private void UpdateTargetVideoEffector()
    {
        // If the part has no target effector, the first valid media track whose animatable is a
        // video is taken. Otherwise only the track for the part's own target effector is used. If
        // no track matches, the video is cleared.
        foreach (var track in AnimationManager.Instance.selectedAnimationClip.GetValidTracks())
        {
            if (track is MediaAnimationTrack &&
                track.animatable != null &&
                (track.animatable as BotMediaEffector).mediaPath.GetMediaType() == MediaPath.MediaType.Video)
            {
                if (referenceMedia.targetMediaEffector == null) // aka, we're targeting a track with a video that we haven't connected with this yet
                {
                    mediaView.UpdateVideo(track.animatable as BotVideoEffector);
                    return;
                }
                else if (referenceMedia.targetMediaEffector == track.animatable)
                {
                    mediaView.UpdateVideo(track.animatable as BotVideoEffector);
                    return;
                }
            }
        }

        mediaView.UpdateVideo(null);
    }

    private void CheckIfUpdateTimeOnVideo(BotAnimationTrack track)
    {
        if(track.animatable != mediaView.targetVideoEffector)
        {
            return;
        }

        // The selected frame is converted to seconds; frame 90 at 30 FPS gives 3.0.
        var driverTarget = track.GetDriverTarget((float)AnimationManager.Instance.SelectedFrame / AnimationManager.Instance.selectedAnimationClip.FPS);

        BotVideoAnimatableDriver driver = track.animatable.GetAnimatableDriver() as BotVideoAnimatableDriver;

        driver.ExpressScrub(driverTarget);
    }
}
