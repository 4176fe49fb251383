/*
 * Applies one API request to the animation player, where clip, time, play and record are each
 * optional and null means leave unchanged. A clip change goes through
 * AnimationManager.SelectAnimationClip with the start time and a play or record flag, record
 * taking precedence over play. Without a clip change, a time becomes a UIEvent_AttemptSetPlaytime
 * marked as API-called, so the player jogs there and starts play or recording only once the jog
 * completes. With neither, the player is told directly to record, play or pause.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;

public class AnimationStateChangeRequest : IAPIRequestAction
{
    public BotAnimationClip targetClip;
    public bool? shouldPlay;
    public long? targetTimeInMS;
    public bool? shouldRecord;

    public void Excecute()
    {
        bool currentlyPlaying = AnimationManager.Instance.animationPlayer.Playing;

        bool setClip = targetClip != null;
        // Asking for the clip that is already selected counts as no clip change, so the time-seek
        // path is used instead.
        if (setClip && targetClip == AnimationManager.Instance.selectedAnimationClip)
        {
            setClip = false;
        }

        bool setTime = targetTimeInMS != null;
        bool setPlaying = shouldPlay != null;
        bool setRecording = shouldRecord != null;


        if (setClip)
        {
            if (setTime)
            {
                if (setRecording && shouldRecord.GetValueOrDefault())
                {
                    // Milliseconds become seconds: 2500 ms gives 2.5 s.
                    AnimationManager.Instance.SelectAnimationClip(targetClip, targetTimeInMS.GetValueOrDefault() / 1000f, false, true);
                }
                else if (setPlaying && shouldPlay.GetValueOrDefault())
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, targetTimeInMS.GetValueOrDefault() / 1000f, true);
                }
                else
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, targetTimeInMS.GetValueOrDefault() / 1000f);
                }
            }
            else
            {
                if (setRecording && shouldRecord.GetValueOrDefault())
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, null, false, true);
                }
                else if (setPlaying && shouldPlay.GetValueOrDefault())
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip, null, true);
                }
                else
                {
                    AnimationManager.Instance.SelectAnimationClip(targetClip);
                }
            }
        }
        else
        {
            if (setTime)
            {
                UIEvent_AttemptSetPlaytime eventData = new UIEvent_AttemptSetPlaytime(targetTimeInMS.GetValueOrDefault() / 1000f, true);
                eventData.playAudioPreview = false;
                // When shouldRecord is present, shouldPlay is ignored, even if shouldRecord is
                // false.
                if (setRecording)
                {
                    eventData.recordOnComplete = setRecording && shouldRecord.GetValueOrDefault();
                }
                else
                {
                    eventData.playOnComplete = setPlaying && shouldPlay.GetValueOrDefault();
                }
                eventData.isAPICalled = true;
                EventsManager.Instance.SendEvent(eventData);
            }
            else
            {
                // A false record or play value pauses; record is checked first, so a request with
                // both uses only record.
                if (setRecording)
                {
                    if (shouldRecord.GetValueOrDefault())
                    {
                        AnimationManager.Instance.animationPlayer.StartRecord();
                    }
                    else
                    {
                        AnimationManager.Instance.animationPlayer.RequestPause();
                    }
                }
                else if (setPlaying)
                {
                    if (shouldPlay.GetValueOrDefault())
                    {
                        AnimationManager.Instance.animationPlayer.StartPlay();
                    }
                    else
                    {
                        AnimationManager.Instance.animationPlayer.RequestPause();
                    }
                }
            }
        }
    }

}
