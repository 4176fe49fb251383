/*
 * Turns animation targets into video playback commands. ExpressTarget acts only when the target's
 * keyframe differs from playingKeyframe, seeking to the target time and then letting
 * UpdatePlayStatus start or pause the video. ExpressScrub seeks on every call and sends pause or
 * resume display events, so the shown frame follows the scrub position. All of these return early
 * while the effector's hasError is set.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Newtonsoft.Json;

public class BotVideoAnimatableDriver : BotMediaAnimatableDriver
{
    public BotVideoAnimatableDriver(BotMediaEffector mediaEffector) :
        base(mediaEffector)
    {
    }

    /// <summary>
    /// Unlike ExpressTarget this seeks on every call; a target with no keyframe rewinds to 0 and
    /// pauses the display instead of seeking.
    /// </summary>
    public void ExpressScrub(IAnimatableDriverTarget driverTarget)
    {
        if (botMediaEffector.hasError)
        {
            return;
        }

        // The target is expected to be a MediaDriverTarget; its parentKeyframe and timeFromStart
        // drive both branches below.
        MediaDriverTarget driverTargetCast = driverTarget as MediaDriverTarget;
        if (driverTargetCast.parentKeyframe == null)
        {
            botMediaEffector.SetPlaybackOffsetFromStart(0);
            EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorPauseDisplay(botMediaEffector as BotVideoEffector));
            return;
        }
        EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorResumeDisplay(botMediaEffector as BotVideoEffector));
        

        botMediaEffector.SetPlaybackOffsetFromStart(driverTargetCast.timeFromStart);
    }

    public override void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        if (botMediaEffector.hasError)
        {
            return;
        }

        MediaDriverTarget driverTargetCast = driverTarget as MediaDriverTarget;
        // Acts only when the keyframe changes, so the same target repeated each frame does not
        // restart or seek playback; a new keyframe starts the video at the target's time.
        if (driverTargetCast.parentKeyframe != playingKeyframe)
        {
            // lastExpressedTarget is updated only together with playingKeyframe, so it holds the
            // target that changed the keyframe.
            playingKeyframe = driverTargetCast.parentKeyframe;
            lastExpressedTarget = driverTarget;
            if (playingKeyframe != null)
            {
                botMediaEffector.SetPlaybackOffsetFromStart(driverTargetCast.timeFromStart);
            }
            UpdatePlayStatus();
        }
    }

    public override void HandleMute(bool muted)
    {
        (botMediaEffector as BotVideoEffector).videoPlayback.SetMuted(muted);
    }

    /// <summary>
    /// Clears the keyframe so UpdatePlayStatus pauses the video.
    /// </summary>
    public override void HandleStop()
    {
        if (botMediaEffector.hasError)
        {
            return;
        }
        playingKeyframe = null;
        UpdatePlayStatus();
    }

    /// <summary>
    /// Brings playback in line with playingKeyframe: playing with no keyframe pauses, and a
    /// keyframe while not playing starts play. The other two cases change nothing.
    /// </summary>
    public override void UpdatePlayStatus()
    {
        if (botMediaEffector.hasError)
        {
            return;
        }
        BotVideoEffector videoMediaEffector = botMediaEffector as BotVideoEffector;
        if (videoMediaEffector.videoPlayback != null)
        {
            if (botMediaEffector.IsPlaying() && playingKeyframe == null)
            {
                // The pause display event is sent only while the animation player runs; the video
                // is paused either way.
                if (AnimationManager.Instance.animationPlayer.Playing)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorPauseDisplay(botMediaEffector as BotVideoEffector));
                }
                botMediaEffector.Pause();
            }
            else if (playingKeyframe != null && !botMediaEffector.IsPlaying())
            {
                EventsManager.Instance.SendEvent(new UIEvent_VideoEffectorResumeDisplay(botMediaEffector as BotVideoEffector));
                botMediaEffector.Play();
            }
        }
    }

}
