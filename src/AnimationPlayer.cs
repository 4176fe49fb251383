/*
 * Drives preview, playback and recording of the selected animation clip through a small state
 * machine over ScrubState, reacting to the UI and API events routed into HandleEvent. Each
 * accepted frame change becomes a jog: JogToPlayTime gathers the clip's driver targets at a
 * playtime, may swap in live input, and sends them through Jogger, saving start and end playtimes
 * so an interrupted jog can be mapped back to a frame. StartRecord creates an AnimationRecorder
 * and then calls StartPlay, which jogs to the play start in PrePlayJog; EndPrePlayJog then runs
 * ExcecutePlay, which hands trimmed curves to MovementManager with HandlePlayProgressed and
 * HandlePlayEnded as callbacks. Work and record area bounds live on the selected clip and are
 * clamped against each other in their setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Owns a reference to the Clip containing all Tracks that can play back animations
/// </summary>
public class AnimationPlayer : IEventResponder
{
    /// <summary>
    /// Set from outside to request one jog to the selected frame; LateUpdate runs the jog and
    /// clears the flag, so several requests within one frame collapse into a single jog.
    /// </summary>
    public bool shouldJogToCurrent;

    /// <summary>
    /// The currently selected Frame to preview and where Play/Record will start.
    /// It should day in sync with EventManager.selectedFrame
    /// </summary>
    public int selectedFrame { get; private set; }

    /// <summary>
    /// The frame the current Play session started at, used to calculate the playtime while playing.
    /// </summary>
    private int playStartedFrame;

    /// <summary>
    /// The last playtime expressed while playing, null when not playing.
    /// </summary>
    private float? lastExpressedPlaytime;

    /// <summary>
    /// Start and end playtimes and the length in seconds of the last timed jog, filled by
    /// JogToPlayTime; UpdateFrameSetJog turns elapsed milliseconds into a completion fraction so
    /// HandleFrameSetJogIncomplete can interpolate where an interrupted jog stopped.
    /// </summary>
    private float frameSetJogStartPlaytime;
    private float frameSetJogEndPlaytime;
    private float frameSetJogDuration;
    private float frameSetJogNormalizedCompletion;
    /// <summary>
    /// While true, an interrupted jog still updates selectedFrame, but HandleFrameSetJogIncomplete
    /// does not start a new jog to that frame; raised around the Stop and jog calls in HandleEvent
    /// and StartPlay.
    /// </summary>
    private bool supressInterruptedJogToCurrent = false;

    /// <summary>
    /// HandleFrameSetJogIncomplete does nothing unless this is true; it is raised only around the
    /// MovementManager.Stop calls in StartPlay and StopPlay.
    /// </summary>
    private bool calcuateTimeFromInterrupt = false;

    /// <summary>
    /// Animatables whose trigger target was already sent during the current scrub, plus the
    /// one-frame playtime window it was sent in; while the scrub stays inside that window those
    /// animatables get no new targets, so the trigger does not repeat.
    /// </summary>
    private List<IAnimatable> animatablesToSupressInJog = new List<IAnimatable>();
    private float? minTimeRangeToSupress;
    private float? maxTimeRangeToSupress;

    /// <summary>
    /// Whether the next executed Play should record artistic input
    /// </summary>
    private bool recordOnPlayExcecute = false;
    /// <summary>
    /// Non-null exactly while Recording is true; created in StartRecord and dropped when play ends,
    /// when the pre-play jog is interrupted, or when a Play arrives during a pending record.
    /// </summary>
    AnimationRecorder animationRecorder = null;
    /// <summary>
    /// Clip captured by StartPlay; ExcecutePlay aborts if the selection changed during the pre-play
    /// jog, and HandlePlayEnded uses it for its tracks and looping.
    /// </summary>
    BotAnimationClip playExcecutedClip;
    /// <summary>
    /// Curves to merge into the running sequence once playback passes RecordAreaEnd; only set when
    /// the control scheme's pre/post behavior is PlayAnimation, and cleared once merged.
    /// </summary>
    private List<IMovementCurve> postRecordAreaCurves;

    /// <summary>
    /// A concise enum to determine if playing or recording due to conditional statements.
    /// </summary>
    private enum ScrubState
    {
        None,
        PrePlayJog,
        Playing,
        /// <summary>
        /// A timed jog to a newly selected frame is running; EndLockedScrubJog or the API seek
        /// callback releases it, and StartPlay stops it.
        /// </summary>
        LockedScrub,
        /// <summary>
        /// Frame changes jog instantly without callbacks; entered when a jog took no time, or
        /// during a drag when the clip has no keyframes.
        /// </summary>
        FreeScrub,
    }
    private ScrubState scrubState;
    /// <summary>
    /// Set by drag events and cleared by UIEvent_ScrubDragEnded; decides whether a finished locked
    /// jog falls back to FreeScrub or to None.
    /// </summary>
    private bool scrubMouseIsDown;
    /// <summary>
    /// Frame a drag started from; while the drag continues, later jogs report it as their start
    /// instead of the last selected frame, so the jog interpolation and scrub lock span the whole
    /// drag.
    /// </summary>
    private int? lockedScrubOriginFrame;

    /// <summary>
    /// The inclusive Frame where the Play path begins
    /// Thisacts as the PlayStart when playing,
    /// the JogTo Target when stopped
    /// </summary>
    public int WorkAreaStart
    {
        get
        {
            return AnimationManager.Instance.selectedAnimationClip.workAreaStart;
        }
        set
        {
            // Start is inclusive, so it is clamped to the last frame; in a 120-frame clip, 150
            // becomes 119. No lower clamp is applied.
            if (value > AnimationManager.Instance.selectedAnimationClip.durationInFrames - 1)
            {
                value = AnimationManager.Instance.selectedAnimationClip.durationInFrames - 1;
            }
            AnimationManager.Instance.selectedAnimationClip.workAreaStart = value;
        }
    }

    /// <summary>
    /// The exclusive Frame where the Play path ends. Artistic input will only be recorded UP TO this frame.
    /// </summary>
    public int WorkAreaEnd
    {
        get
        {
            return AnimationManager.Instance.selectedAnimationClip.workAreaEnd;
        }
        set
        {
            // End is exclusive, so it may equal the duration; in a 120-frame clip, 150 becomes
            // 120.
            if (value > AnimationManager.Instance.selectedAnimationClip.durationInFrames)
            {
                value = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
            }
            AnimationManager.Instance.selectedAnimationClip.workAreaEnd = value;
        }
    }

    /// <summary>
    /// The inclusive Frame where artistic input will start being recorded
    /// </summary>
    public int RecordAreaStart 
    { 
        get 
        { 
            // The stored value is left alone; reading it through WorkAreaStart keeps the record
            // area inside a narrowed work area.
            if(AnimationManager.Instance.selectedAnimationClip.recordAreaStart < WorkAreaStart)
            {
                return WorkAreaStart;
            }
            return AnimationManager.Instance.selectedAnimationClip.recordAreaStart;
        } 
        set 
        {
            if (value < WorkAreaStart)
            {
                value = WorkAreaStart;
            }
            AnimationManager.Instance.selectedAnimationClip.recordAreaStart = value;
            // The two record setters call each other to keep at least one frame between start and
            // end; with a 0–10 work area, setting start to 10 pushes end to 11, which is clamped
            // to 10 and then pulls start back to 9.
            if(RecordAreaEnd <= RecordAreaStart)
            {
                RecordAreaEnd = RecordAreaStart + 1;
            }
        } 
    }

    /// <summary>
    /// The exclusive Frame where artistic input will no longer be recorded
    /// </summary>
    public int RecordAreaEnd 
    { 
        get 
        {
            // Like RecordAreaStart, the stored end is bounded by WorkAreaEnd on read rather than
            // rewritten.
            if (AnimationManager.Instance.selectedAnimationClip.recordAreaEnd > WorkAreaEnd)
            {
                return WorkAreaEnd;
            }
            return AnimationManager.Instance.selectedAnimationClip.recordAreaEnd;
        } 
        set 
        {
            if (value > WorkAreaEnd)
            {
                value = WorkAreaEnd;
            }
            AnimationManager.Instance.selectedAnimationClip.recordAreaEnd = value;
            // Mirror of the start setter: an end at or before the start moves the start to one
            // frame before the end.
            if (RecordAreaStart >= RecordAreaEnd)
            {
                RecordAreaStart = RecordAreaEnd - 1;
            }
        } 
    }

    /// <summary>
    /// Is this Animator currently playing its animation?
    /// </summary>
    public bool Playing
    {
        get
        {
            return scrubState == ScrubState.Playing;
        }
    }

    /// <summary>
    /// Is this Animator currently recording artistic input to the active Clip?
    /// </summary>
    public bool Recording
    {
        get
        {
            // Recording depends only on the recorder's existence, so it is already true during the
            // pre-play jog of a record.
            return animationRecorder != null;
        }
    }

    /// <summary>
    /// Is this Animator currently jogging to the start position before playing?
    /// </summary>
    public bool PrePlayJogging
    {
        get
        {
            return scrubState == ScrubState.PrePlayJog;
        }
    }

    /// <summary>
    /// Should only be called once at app start. Will throw errors otherwise.
    /// </summary>
    public void Init()
    {
        selectedFrame = 0;
        scrubState = ScrubState.None;
        scrubMouseIsDown = false;
        // Registration is what routes UI events into HandleEvent.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    /// <summary>
    /// Should only be called once at app close.
    /// </summary>
    public void Clear()
    {
        selectedFrame = 0;
        scrubState = ScrubState.None;
        scrubMouseIsDown = false;
    }

    /// <summary>
    /// excecutes a move to the targets of the given playtime
    /// </summary>
    /// <param name="targetPlayTime"></param>
    private void JogToPlayTime(float targetPlayTime, bool instant, bool curved, bool includeLiveInput, int previousFrame , Action<bool> onComplete = null, Action<long> onUpdate = null)
    {
        // Playtimes past the clip end are clamped, so targets are taken at the last valid time.
        if (targetPlayTime > AnimationManager.Instance.selectedAnimationClip.DurationInSeconds)
        {
            targetPlayTime = AnimationManager.Instance.selectedAnimationClip.DurationInSeconds;
        }
        List<IAnimatableDriverTarget> jogToTargets = GetClip().GetTargetsForPlaytime(targetPlayTime);

        // Used for the pre-play jog of a record: for each animatable that shows input before
        // playing, the first clip target for that animatable is removed and the recorder's live
        // target is appended instead.
        if (includeLiveInput && ControlSchemeManager.Instance.activeControlScheme != null)
        {
            List<IAnimatable> animatablesToShowInput = animationRecorder.GetAllAnimatablesThatShowInputBeforePlaying();
            if(animatablesToShowInput.Count > 0)
            {
                List<IAnimatableDriverTarget> allTargetsWithInput = animationRecorder.GetAllLiveDriverTargets();

                List<IAnimatableDriverTarget> targetsToReplace = new List<IAnimatableDriverTarget>();
                List<IAnimatableDriverTarget> targetsToAdd = new List<IAnimatableDriverTarget>();
                foreach (IAnimatableDriverTarget inputTarget in allTargetsWithInput)
                {
                    if(animatablesToShowInput.Contains(inputTarget.GetAnimatableDriver().GetAnimatable()))
                    {
                        foreach (IAnimatableDriverTarget jogTarget in jogToTargets)
                        {
                            if (jogTarget.GetAnimatableDriver().GetAnimatable() == inputTarget.GetAnimatableDriver().GetAnimatable())
                            {
                                targetsToReplace.Add(jogTarget);
                                break;
                            }
                        }
                        targetsToAdd.Add(inputTarget);
                    }
                }
                foreach( IAnimatableDriverTarget jogTarget in targetsToReplace)
                {
                    jogToTargets.Remove(jogTarget);
                }
                jogToTargets.AddRange(targetsToAdd);
            }
        }

        List<IAnimatableDriverTarget> toSetJogTargets = new List<IAnimatableDriverTarget>();
        // While scrubbing, a trigger target is sent once per one-frame window; at 24 fps and 1.30
        // s, frame 31 gives a window of 1.2917–1.3333 s, and that animatable is skipped until the
        // scrub leaves it.
        if ((scrubState == ScrubState.FreeScrub || scrubState == ScrubState.LockedScrub))
        {
            // Leaving the stored window forgets all suppressed animatables, so triggers can fire
            // again at the new frame.
            if (minTimeRangeToSupress != null && maxTimeRangeToSupress != null && (targetPlayTime < minTimeRangeToSupress || targetPlayTime > maxTimeRangeToSupress))
            { 
                minTimeRangeToSupress = null;
                maxTimeRangeToSupress = null;
                animatablesToSupressInJog = new List<IAnimatable>();
            }

            foreach (IAnimatableDriverTarget jogToTarget in jogToTargets)
            {
                if(!animatablesToSupressInJog.Contains(jogToTarget.GetAnimatableDriver().GetAnimatable()))
                {
                    toSetJogTargets.Add(jogToTarget);
                    if (jogToTarget is TriggerDriverTarget)
                    {
                        animatablesToSupressInJog.Add(jogToTarget.GetAnimatableDriver().GetAnimatable());
                        if (minTimeRangeToSupress == null && maxTimeRangeToSupress == null)
                        {
                            float targetFrame = Mathf.FloorToInt(targetPlayTime * GetFPS());
                            minTimeRangeToSupress = targetFrame / GetFPS();
                            maxTimeRangeToSupress = minTimeRangeToSupress + 1f / GetFPS();
                        }
                    }
                }
            }
        }
        else
        {
            toSetJogTargets = jogToTargets;
        }

        // Distinct animatables only, used to fetch home jog parameters for exactly the animatables
        // being moved.
        List<IAnimatable> animatablesToSet = new List<IAnimatable>();
        foreach (IAnimatableDriverTarget target in toSetJogTargets)
        {
            if(!animatablesToSet.Contains(target.GetAnimatableDriver().GetAnimatable()))
                animatablesToSet.Add(target.GetAnimatableDriver().GetAnimatable());
        }

        Jogger.JogParams jogParams = PartDepot.Instance.GetJogToHomeParams(animatablesToSet);
        jogParams.targets.AddRange(toSetJogTargets);

        List<IKChain> allIKChains = PartDepot.Instance.GetParts<IKChain>();

        // Both callbacks are extended with +=, so a caller's callback still runs, and every IK
        // chain view follows its targets during and after the jog.
        onUpdate += (long l) =>
        {
            foreach (IKChain chain in allIKChains)
            {
                (chain.partView as IKChainView).UpdatePositionToTarget();
            }
        };

        onComplete += (bool complete) =>
        {
            foreach (IKChain chain in allIKChains)
            { 
                (chain.partView as IKChainView).UpdatePositionToTarget();
            }
        };

        jogParams.instant = instant;
        jogParams.curved = curved;
        jogParams.onComplete = onComplete;
        jogParams.onUpdate = onUpdate;

        Jogger.SendJog(jogParams);

        // Only timed jogs record their span; duration comes from the sequence just started, or 0
        // if none, and the start playtime comes from previousFrame.
        if (!instant)
        {
            frameSetJogDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
            frameSetJogEndPlaytime = targetPlayTime;
            frameSetJogStartPlaytime = previousFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS;
            frameSetJogNormalizedCompletion = 0;
        }
    }

    /// <summary>
    /// excecutes a move to the currently selected frame
    /// </summary>
    public void JogToCurrentPlaytime(bool instant = false, bool curved = true, Action<bool> onComplete = null)
    {
        float targetPlaytime = selectedFrame / (float)GetFPS();

        // If a movement is already running, the arguments are overridden and the jog is always
        // timed and curved.
        if (MovementManager.Instance.inProgressSequence != null)
        {
            JogToPlayTime(targetPlaytime, false, true, false, selectedFrame, onComplete);
            return;
        }

        JogToPlayTime(targetPlaytime, instant, curved, false, selectedFrame, onComplete);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_AttemptSetPlaytime attemptSetFrameEvent:

                // Any set-playtime request first stops playback or cancels the pre-play jog.
                if(scrubState == ScrubState.Playing)
                {
                    RequestPause();
                }
                else if(scrubState == ScrubState.PrePlayJog)
                {
                    MovementManager.Instance.Stop();
                    scrubState = ScrubState.None;
                }

                // A request for the frame already selected stops here unless it carries a raw
                // playtime.
                if (!attemptSetFrameEvent.usePlaytime && attemptSetFrameEvent.frame == selectedFrame)
                {
                    break;
                }

                // Jogs are timed only when some controller is connected, handshaking or resetting;
                // with none, every jog in this case is instant.
                bool anyConnected = false;
                foreach (BotTangoSerial.SerialController controller in SerialCommsManager.Instance.GetAllControllers())
                {
                    SerialControllerStatus status = SerialCommsManager.Instance.controllerMetaData[controller].Status;
                    if (status == SerialControllerStatus.Connected
                        || status == SerialControllerStatus.WaitingForHandshake
                        || status == SerialControllerStatus.HandshakeTimedOut
                        || status == SerialControllerStatus.Resetting)
                    {
                        anyConnected = true;
                        break;
                    }
                }
                bool isInstant = !anyConnected;

                int previousFrame = selectedFrame;
                // During a drag, the first event stores the origin and later ones reuse it as the
                // jog start.
                if (attemptSetFrameEvent.isScrubDrag)
                {
                    scrubMouseIsDown = true;
                    if (lockedScrubOriginFrame != null)
                    {
                        previousFrame = lockedScrubOriginFrame.GetValueOrDefault();
                    }
                    else
                    {
                        lockedScrubOriginFrame = previousFrame;
                    }
                }

                // Rounded to the nearest frame: 1.30 s at 24 fps gives 31.2, so frame 31.
                selectedFrame = Mathf.RoundToInt(attemptSetFrameEvent.playtime * GetFPS());

                EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());

                if (attemptSetFrameEvent.isAPICalled)
                {
                    // A seek alone ends its scrub lock once its jog is done; no mouse holds an API
                    // seek, so the lock ends in None rather than a free scrub.
                    Action<bool> onComplete = (bool jogCompleted) =>
                    {
                        if (jogCompleted && scrubState == ScrubState.LockedScrub)
                        {
                            EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
                            scrubState = ScrubState.None;
                            lockedScrubOriginFrame = null;
                        }
                    };
                    // Record and play callbacks replace the lock-releasing callback; StartPlay
                    // ends a LockedScrub itself.
                    if (attemptSetFrameEvent.recordOnComplete)
                    {
                        onComplete = (bool jogCompleted) => { if (jogCompleted) { StartRecord(); } };
                    }
                    else if (attemptSetFrameEvent.playOnComplete)
                    {
                        onComplete = (bool jogCompleted) => { if (jogCompleted) { StartPlay(); } };
                    }

                    JogToPlayTime(attemptSetFrameEvent.playtime, isInstant, true, false, previousFrame, onComplete);
                    // Read after the jog has started; an instant jog counts as zero duration.
                    float jogDuration = isInstant ? 0 : MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();

                    if (Playing || PrePlayJogging)
                    {
                        // The jog ended at once and its callback has already started play or recording.
                    }
                    else if (jogDuration > 0)
                    {
                        // The UI lock notice is sent only for jogs over 0.1 s, but any positive
                        // duration locks the scrub.
                        if(jogDuration > 0.1f)
                        {
                            EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(jogDuration, previousFrame, selectedFrame));
                        }
                        scrubState = ScrubState.LockedScrub;
                    }
                    else
                    {
                        scrubState = ScrubState.None;
                    }
                }
                else if (scrubState == ScrubState.FreeScrub)
                {
                    // Free scrubbing always jogs instantly and uncurved, with no completion
                    // callback.
                    JogToPlayTime(attemptSetFrameEvent.playtime, true, false, false, previousFrame);
                }
                else if (GetClip().GetAllKeyframes().Count > 0)
                {//if we can execute a jog
                    // The running movement is stopped with re-jogging suppressed, so its
                    // interrupted callback cannot start a competing jog; progress is tracked only
                    // for timed jogs.
                    supressInterruptedJogToCurrent = true;
                    MovementManager.Instance.Stop();

                    Action<long> onUpdate = null;
                    if (!isInstant)
                    {
                        onUpdate = UpdateFrameSetJog;
                    }

                    JogToPlayTime(attemptSetFrameEvent.playtime, isInstant, true, false, previousFrame, EndLockedScrubJog, onUpdate);
                    supressInterruptedJogToCurrent = false;

                    float jogDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();
                    // A jog that took time locks the scrub until EndLockedScrubJog; a zero-length
                    // one leaves scrubbing free.
                    if (jogDuration > 0)
                    {
                        if (jogDuration >= 0.1f)
                        {
                            EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(jogDuration, previousFrame, selectedFrame));
                        }
                        scrubState = ScrubState.LockedScrub;
                    }
                    else
                    {
                        scrubState = ScrubState.FreeScrub;
                    }
                }
                else
                {
                    // Without keyframes the jog is always instant; a drag stays free, a click ends
                    // in None.
                    JogToPlayTime(attemptSetFrameEvent.playtime, true, false, false, previousFrame);
                    if (attemptSetFrameEvent.isScrubDrag)
                    {
                        scrubState = ScrubState.FreeScrub;
                    }
                    else
                    {
                        scrubState = ScrubState.None;
                    }
                }

                // Each media track with a target at this playtime plays a short scrub preview.
                if(attemptSetFrameEvent.playAudioPreview)
                {
                    foreach (BotAnimationTrack track in GetClip().animationTracks)
                    {
                        if (track is MediaAnimationTrack)
                        {
                            IAnimatableDriverTarget target = (track as MediaAnimationTrack).GetDriverTarget(attemptSetFrameEvent.playtime);
                            if (target != null)
                            {
                                MediaManager.Instance.PlayScrubPreview(target);
                            }
                        }
                    }
                }
                break;

            case UIEvent_ScrubDragEnded _:
                scrubMouseIsDown = false;
                // Releasing the mouse ends a free scrub; a running lock keeps its origin so
                // EndLockedScrubJog clears it, and trigger suppression resets so the next scrub
                // fires triggers again.
                if (scrubState == ScrubState.FreeScrub)
                {
                    scrubState = ScrubState.None;
                }
                if(scrubState != ScrubState.LockedScrub)
                {
                    lockedScrubOriginFrame = null;
                }
                animatablesToSupressInJog = new List<IAnimatable>();
                minTimeRangeToSupress = null;
                maxTimeRangeToSupress = null;
                break;

            case UIEvent_AnimationKeyframesChanged _:
                //if we are playing back or recording and a keyframe becomes unpaired
                RequestPause();
                break;

            // Selecting another clip always stops playback or recording of the current one.
            case UIEvent_BotAnimationClipSelected _:
                RequestPause();
                break;

            case UIEvent_FileOpened _:
            case UIEvent_NewProjectLoaded _:
                // A newly loaded project drops trigger suppression that refers to the old one's
                // animatables.
                animatablesToSupressInJog = new List<IAnimatable>();
                minTimeRangeToSupress = null;
                maxTimeRangeToSupress = null;
                break;
        }
    }

    private BotAnimationClip GetClip()
    {
        return AnimationManager.Instance.selectedAnimationClip;
    }

    private int GetFPS()
    {
        return GetClip().FPS;
    }

    /// <summary>
    /// Ends a locked scrub once its jog finishes, or handles an interrupted jog
    /// </summary>
    private void EndLockedScrubJog(bool didFinish)
    {
        // A finished jog returns to FreeScrub if the mouse is still down, else to None; an
        // interrupted one may re-derive the selected frame.
        if (didFinish)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
            if (scrubMouseIsDown)
            {
                scrubState = ScrubState.FreeScrub;
            }
            else
            {
                scrubState = ScrubState.None;
            }
            lockedScrubOriginFrame = null;
        }
        else
        {
            HandleFrameSetJogIncomplete();
        }
    }

    /// <summary>
    /// Starts the animation and recorders
    /// </summary>
    private void EndPrePlayJog(bool didFinish)
    {
        // The lock notice ends either way; on interruption the pending record request and its
        // recorder are dropped instead of playing.
        EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
        if (didFinish)
        {
            ExcecutePlay();
        }
        else
        {
            recordOnPlayExcecute = false;
            animationRecorder = null;
            HandleFrameSetJogIncomplete();
        }
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPrePlayJogEnded());
    }

    private void UpdateFrameSetJog(long movementTime)
    {
        // Elapsed seconds over jog length; 500 ms into a 2 s jog gives 0.25.
        frameSetJogNormalizedCompletion = (movementTime / 1000f) / frameSetJogDuration;
    }

    /// <summary>
    /// Sets the selected frame to where an interrupted jog stopped
    /// </summary>
    private void HandleFrameSetJogIncomplete()
    {
        if (!calcuateTimeFromInterrupt)
            return;

        // With start 1.0 s, end 3.0 s and completion 0.25, the playtime is 1.5 s, which is frame
        // 36 at 24 fps.
        float playtime = Mathf.Lerp(frameSetJogStartPlaytime, frameSetJogEndPlaytime, frameSetJogNormalizedCompletion);

        selectedFrame = Mathf.RoundToInt(playtime * GetFPS());

        EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());

        // In Animate mode, and unless suppressed, the bots then jog to that frame; StopPlay leaves
        // this enabled, StartPlay suppresses it.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate && !supressInterruptedJogToCurrent)
        {
            JogToCurrentPlaytime(false, true);
        }
    }

    /// <summary>
    /// Jogs to workAreaStart, performs all logic to make sure that is valid.
    /// If successful, it calls ExcecutePlay()
    /// </summary>
    public void StartPlay()
    {
        // A Play during play or pre-play jog is ignored, and it also cancels any pending record
        // request, dropping its recorder.
        if(scrubState == ScrubState.Playing || scrubState == ScrubState.PrePlayJog)
        {
            if (recordOnPlayExcecute)
            {
                animationRecorder = null;
            }
            recordOnPlayExcecute = false;
            return;
        }

        // Captured so ExcecutePlay can detect a clip change during the pre-play jog.
        playExcecutedClip = GetClip();

        supressInterruptedJogToCurrent = true;

        // A running locked jog is stopped with interrupt timing on, so selectedFrame becomes where
        // the jog actually stopped.
        if (scrubState == ScrubState.LockedScrub)
        {
            calcuateTimeFromInterrupt = true;
            MovementManager.Instance.Stop();
            calcuateTimeFromInterrupt = false;
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLockEnded());
        }

        // Jump to WorkAreaStart only if some valid track has keyframes and the selected frame is
        // outside [WorkAreaStart, WorkAreaEnd); with work area 10–50, frame 60 becomes 10 while
        // frame 20 stays.
        bool jumpToWorkAreaStart = false;
        foreach (BotAnimationTrack track in GetClip().GetValidTracks())
        {
            if(track.GetAllKeyframes().Count > 0)
            {
                jumpToWorkAreaStart = true;
                break;
            }
        }
        if(selectedFrame >= WorkAreaStart && selectedFrame < WorkAreaEnd)
        {
            jumpToWorkAreaStart = false;
        }

        int previouslyExpressedFrame = selectedFrame;
        if (jumpToWorkAreaStart) 
        {
            selectedFrame = WorkAreaStart;
        }

        scrubState = ScrubState.PrePlayJog;
        // The pre-play jog is always timed and curved, includes live input when recording, and
        // hands its result to EndPrePlayJog.
        JogToPlayTime((float)selectedFrame / AnimationManager.Instance.selectedAnimationClip.FPS, false, true, recordOnPlayExcecute, previouslyExpressedFrame, EndPrePlayJog, UpdateFrameSetJog);

        float jogDuration = MovementManager.Instance.inProgressSequence == null ? 0 : MovementManager.Instance.inProgressSequence.GetDurration();

        EventsManager.Instance.SendEvent(new UIEvent_AnimationFrameSelectionChanged());
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPrePlayJogBegan());
        // If the jog has already left PrePlayJog, or is under 0.1 s, no lock notice is sent.
        if (scrubState == ScrubState.PrePlayJog && jogDuration >= 0.1f)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ScrubLock(jogDuration, previouslyExpressedFrame, selectedFrame));
        }

        supressInterruptedJogToCurrent = false;
    }

    /// <summary>
    /// Starts the animation and recorders
    /// </summary>
    public void StartRecord()
    {
        // A Record during play or pre-play jog is ignored, as a Play is, so the running play or
        // recording keeps its recorder.
        if (Playing || PrePlayJogging)
        {
            return;
        }

        recordOnPlayExcecute = true;

        // Recording starts at the selected frame when it is inside the record area, else at its
        // start; with record area 20–40, frame 30 stays 30 and frame 45 gives 20.
        int recordFrame = RecordAreaStart;
        if(selectedFrame >= RecordAreaStart && selectedFrame < RecordAreaEnd)
        {
            recordFrame = selectedFrame;
        }

        // Created before StartPlay so the pre-play jog can include live input and Recording is
        // already true.
        animationRecorder = new AnimationRecorder(recordFrame, ControlSchemeManager.Instance.activeControlScheme);
        StartPlay();
    }

    /// <summary>
    /// Starts the animation and recorders
    /// </summary>
    private void ExcecutePlay()
    {
        // If another clip was selected during the pre-play jog, play is abandoned.
        if(GetClip() != playExcecutedClip)
        {
            scrubState = ScrubState.None;
            return;
        }

        scrubState = ScrubState.Playing;

        //used for updating animation time later
        playStartedFrame = selectedFrame;

        float FPS = AnimationManager.Instance.selectedAnimationClip.FPS;

        List<IMovementCurve> movementCurves = new List<IMovementCurve>();
        // When recording, the curves come from the recorder rather than the clip, and the record
        // request is consumed here.
        if (recordOnPlayExcecute)
        {
            recordOnPlayExcecute = false;
            movementCurves = animationRecorder.GetAllNonRecordingCurves();

            // Curves left by a take paused before the record area end are not this take's.
            postRecordAreaCurves = null;
            if (ControlSchemeManager.Instance.activeControlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.PlayAnimation)
            {
                postRecordAreaCurves = animationRecorder.GetAllPostRecordingMovementCurves(WorkAreaEnd / FPS);
            }
        }
        else
        {
            movementCurves = GetClip().GetAllCurves();
        }

        // Unless the whole clip plays from frame 0, curves that do not fall in the play range are
        // dropped and the others are trimmed to it.
        if(selectedFrame != 0 || WorkAreaEnd != AnimationManager.Instance.selectedAnimationClip.durationInFrames)
        {
            List<IMovementCurve> trimmedCurves = new List<IMovementCurve>();
            foreach (IMovementCurve curve in movementCurves)
            {
                if(curve.FallsInRange(selectedFrame / FPS, WorkAreaEnd / FPS))
                {
                    curve.Trim(selectedFrame / FPS, WorkAreaEnd / FPS, true);
                    trimmedCurves.Add(curve);
                }
            }
            movementCurves = trimmedCurves;
        }

        // Play length in whole milliseconds; frames 24 to 72 at 24 fps give (3 − 1) × 1000 = 2000.
        long durration = Convert.ToInt64((WorkAreaEnd / FPS - selectedFrame / FPS) * 1000);

        //start the animation
        MovementManager.Instance.Move(new MovementManager.MovementSequence(movementCurves, HandlePlayEnded, HandlePlayProgressed, durration), MovementManager.MergeType.CreateNewSequenceAndKeepIncompleteCurves);

        EventsManager.Instance.SendEvent(new UIEvent_AnimationBeganPlaying());
    }

    /// <summary>
    /// Stops the current Play
    /// </summary>
    public void RequestPause()
    {
        // The pause event is sent even when nothing is playing.
        EventsManager.Instance.SendEvent(new UIEvent_AnimationPauseRequested());
        StopPlay();
    }

    /// <summary>
    /// stops and playback and stops any recording that is active.
    /// </summary>
    private void StopPlay()
    {
        // Stopping with interrupt timing on moves selectedFrame to where play stopped and, in
        // Animate mode, jogs the bots there.
        if (scrubState == ScrubState.Playing || scrubState == ScrubState.PrePlayJog)
        {
            calcuateTimeFromInterrupt = true;
            MovementManager.Instance.Stop();
            calcuateTimeFromInterrupt = false;
        }
        scrubState = ScrubState.None;
    }

    private void HandlePlayEnded(bool clipCompleted)
    {
        // Tracks of the clip that actually played are notified, even if another clip is selected
        // now.
        foreach (BotAnimationTrack track in playExcecutedClip.GetValidTracks())
        {
            track.HandlePlayStopped();
        }
        scrubState = ScrubState.None;
        lastExpressedPlaytime = null;

        EventsManager.Instance.SendEvent(new UIEvent_AnimationStoppedPlaying());

        // Looping only happens for a completed, non-recording play of a looping clip that is still
        // selected; otherwise the captured clip is released.
        if (!Recording && clipCompleted && playExcecutedClip.loop && playExcecutedClip == GetClip())
        {
            StartPlay();
        }
        else
        {
            playExcecutedClip = null;
        }

        // A finished recording is closed, its recorder dropped, and the bots jog back to the
        // selected frame.
        if (Recording)
        {
            animationRecorder.PlayEnded();
            animationRecorder = null;
            JogToCurrentPlaytime(false, true);
        }
    }

    private void HandlePlayProgressed(long movementTime)
    {
        // Elapsed time plus the start offset; started at frame 48 at 24 fps, 500 ms in gives 2.5
        // s.
        float playtime = (movementTime / 1000f) + (playStartedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS);

        lastExpressedPlaytime = playtime;

        EventsManager.Instance.SendEvent(new UIEvent_ScrubToPlaytime(playtime));

        selectedFrame = AnimationTimeUtils.PlaytimeToFrame(playtime);

        if (Recording)
        {
            animationRecorder.UpdateWhileAnimating(playtime);
            // Once playback passes RecordAreaEnd, the post-record curves are merged into the
            // running sequence; nulling them prevents a second merge.
            if(postRecordAreaCurves!=null && playtime >= (float)RecordAreaEnd / playExcecutedClip.FPS)
            {
                //add in the post record area curves
                MovementManager.MovementSequence postCurveSequence = new MovementManager.MovementSequence(postRecordAreaCurves, null, null, 0L);
                MovementManager.Instance.Move(postCurveSequence, MovementManager.MergeType.MergeNewCurvesIntoExistingSequence);
                postRecordAreaCurves = null;
            }
        }
    }

    /// <summary>
    /// Returns the exact playtime during play, since HandlePlayEnded clears lastExpressedPlaytime,
    /// and otherwise the selected frame converted to seconds.
    /// </summary>
    public float GetCurrentPlaytime()
    {
        //while playing, the last expressed playtime is the most accurate
        if (lastExpressedPlaytime != null)
        {
            return lastExpressedPlaytime.GetValueOrDefault();
        }

        //otherwise, selectedFrame is our 'last expressed playtime'
        return (float)selectedFrame / AnimationManager.Instance.selectedAnimationClip.FPS;
    }

    public void LateUpdate()
    {
        if(shouldJogToCurrent)
        {
            JogToCurrentPlaytime(false, true);
            shouldJogToCurrent = false;
        }
    }
}
