using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// Turns live control-map targets into keyframes while the clip plays. Samples are gathered per
/// animatable and only become keyframes and one undo step in PlayEnded.
/// </summary>
public class AnimationRecorder
{
    const float CURVE_FIT_ERROR = 0.035f;

    /// <summary>
    /// Keys are fixed in the constructor to the directly mapped animatables. A target whose
    /// animatable is not a key would throw when its sample is stored.
    /// </summary>
    Dictionary<IAnimatable, List<CurveGenerationSample>> samples;

    /// <summary>
    /// Set around each SendJog so that the update caused by our own jog returns early instead of
    /// jogging again.
    /// </summary>
    bool sleep;
    bool recordingBegan;
    float beganRecordingTime;

    bool waitForInput;

    /// <summary>
    /// Frame where recorded keyframes begin. In OnFirstInput mode it is reset to the play frame of
    /// the first input.
    /// </summary>
    int startFrame;

    /// <summary>
    /// Null while practicing, so a first input during practice gives start frame 0.
    /// </summary>
    float? playtimeInSeconds;

    ILiveControlMap soloedMap;

    //blendin is the only time between in which the values from the curve should take effect
    Vector2 blendIn;
    //blendnout is the only time out which the curve values should take effect
    Vector2 blendOut;

    private ControlScheme controlScheme;

    public AnimationRecorder(int startFrame, ControlScheme controlScheme)
    {
        this.startFrame = startFrame;
        this.controlScheme = controlScheme;

        samples = new Dictionary<IAnimatable, List<CurveGenerationSample>>();

        if (controlScheme != null)
        {
            // Only direct animatables get sample lists. Sub and sibling animatables are used only
            // when trimming existing curves.
            var animatables = GetRecordingAnimatables(false, false);
            foreach (var animatable in animatables)
            {
                samples.Add(animatable, new List<CurveGenerationSample>());
            }

            if (controlScheme.captureBehavior == ControlScheme.CaptureBehavior.OnFirstInput)
            {
                // Nothing is sampled until some map reports input, and OnMapInputOccured clears
                // this flag.
                waitForInput = true;

                var controlMaps = GetAllRecordingMaps();
                foreach (var controlMap in controlMaps)
                {
                    controlMap.BeginSignalOnInput(OnMapInputOccured);
                }
            }
            if (controlScheme.blendInOut)
            {
                var blendTimeNullable = controlScheme.GetBlendTime();
                if (blendTimeNullable.HasValue)
                {
                    // The blend-in for OnFirstInput is set later, in OnMapInputOccured.
                    if(controlScheme.captureBehavior != ControlScheme.CaptureBehavior.OnFirstInput)
                    {
                        // Times are in seconds, from frame divided by FPS. For example, start
                        // frame 60 at 30 FPS gives 2.0 s.
                        blendIn.x = (float)startFrame / AnimationManager.Instance.selectedAnimationClip.FPS;

                        // A blend length of 2 frames or less gives a zero-width window with no
                        // real blend. For example, 15 frames at 30 FPS gives blendIn of 2.0 to 2.5
                        // s.
                        if (blendTimeNullable.Value.x > 2)
                        {
                            blendIn.y = blendIn.x + (float)blendTimeNullable.Value.x / AnimationManager.Instance.selectedAnimationClip.FPS;
                        }
                        else
                        {
                            blendIn.y = blendIn.x;
                        }
                    }

                    // Blend-out ends at the record area end and reaches back by the blend length.
                    blendOut.y = (float)AnimationManager.Instance.animationPlayer.RecordAreaEnd / AnimationManager.Instance.selectedAnimationClip.FPS;

                    if (blendTimeNullable.Value.y > 2)
                    {
                        blendOut.x = blendOut.y - (float)blendTimeNullable.Value.y / AnimationManager.Instance.selectedAnimationClip.FPS;
                    }
                    else
                    {
                        blendOut.x = blendOut.y;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Solo constructor. It always starts at frame 0, and only the soloed map is read. Samples are
    /// never recorded for it (see UpdateWhileAnimating).
    /// </summary>
    public AnimationRecorder(ILiveControlMap soloedMap, ControlScheme controlScheme) : this(0, controlScheme)
    {
        this.soloedMap = soloedMap;
    }

    /// <summary>
    /// Called by the first map that detects input. Signalling is stopped on all maps so this runs
    /// only once.
    /// </summary>
    private void OnMapInputOccured()
    {
        var controlMaps = GetAllRecordingMaps();
        foreach (var controlMap in controlMaps)
        {
            controlMap.EndSignalOnInput();
        }
        // Rounds the current play time to a frame. For example, 3.27 s at 30 FPS gives frame 98.
        startFrame = Mathf.RoundToInt(playtimeInSeconds.GetValueOrDefault() * AnimationManager.Instance.selectedAnimationClip.FPS);
        waitForInput = false;

        if (controlScheme.blendInOut)
        {
            var blendTimeNullable = controlScheme.GetBlendTime();
            if (blendTimeNullable.HasValue)
            {
                blendIn.x = playtimeInSeconds.GetValueOrDefault();

                if (blendTimeNullable.Value.x > 2)
                {
                    blendIn.y = blendIn.x + (float)blendTimeNullable.Value.x / AnimationManager.Instance.selectedAnimationClip.FPS;
                }
                else
                {
                    blendIn.y = blendIn.x;
                }
            }
        }
    }

    /// <summary>
    /// Builds a list with duplicates removed, in map order. The flags widen it to driver sub and
    /// sibling animatables.
    /// </summary>
    private List<IAnimatable> GetRecordingAnimatables(bool includeSubanimatables, bool includeSiblings)
    {
        List<IAnimatable> animatablesToRecord = new List<IAnimatable>();
        if (controlScheme != null)
        {
            var controlMaps = GetAllRecordingMaps();
            foreach (var controlMap in controlMaps)
            {
                if (!animatablesToRecord.Contains(controlMap.animatable))
                {
                    animatablesToRecord.Add(controlMap.animatable);
                }

                if (includeSubanimatables)
                {
                    foreach (var animatable in controlMap.animatable.GetAnimatableDriver().GetAllSubAnimatables(false))
                    {
                        if (!animatablesToRecord.Contains(animatable))
                        {
                            animatablesToRecord.Add(animatable);
                        }
                    }
                }
                if (includeSiblings)
                {
                    foreach (var animatable in controlMap.animatable.GetAnimatableDriver().GetAllSiblingAnimatables())
                    {
                        if (!animatablesToRecord.Contains(animatable))
                        {
                            animatablesToRecord.Add(animatable);
                        }
                    }
                }
            }
        }
        return animatablesToRecord;
    }

    /// <summary>
    /// The soloed map replaces the whole scheme. Otherwise disconnected maps and maps hidden by a
    /// higher layer are removed.
    /// </summary>
    private List<ILiveControlMap> GetAllRecordingMaps()
    {
        List<ILiveControlMap> controlMaps = new List<ILiveControlMap>();
        if (soloedMap != null)
        {
            controlMaps.Add(soloedMap);
        }
        else
        {
            //get all discclosed maps
            controlMaps = controlScheme.GetControlMaps(false);

            //filter out all disconnected maps
            List<ILiveControlMap> mapsToFilter = new List<ILiveControlMap>();
            foreach (var map in controlMaps)
            {
                if (!map.DeviceConnected)
                {
                    mapsToFilter.Add(map);
                }
            }

            //filter out all maps obscuired by a higher layer
            var obscuredMaps = controlScheme.GetObscuredControlMaps();
            foreach (var map in mapsToFilter)
            {
                if (controlMaps.Contains(map))
                {
                    controlMaps.Remove(map);
                }
            }
            foreach (var map in obscuredMaps)
            {
                if (controlMaps.Contains(map))
                {
                    controlMaps.Remove(map);
                }
            }
        }

        return controlMaps;
    }

    /// <summary>
    /// Animatables whose live input should show before play starts. With blending, only those
    /// without a track qualify, because the others have animation to blend from.
    /// </summary>
    public List<IAnimatable> GetAllAnimatablesThatShowInputBeforePlaying()
    {
        List<IAnimatable> animatablesRecorded = GetRecordingAnimatables(false, false);
        if (controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.DisableOutputsAndNoAnimation)
        {
            return animatablesRecorded;
        }
        else if(controlScheme.blendInOut)
        {
            List<IAnimatable> animatablesWithoutTracks = new List<IAnimatable>();
            foreach (var animatable in animatablesRecorded)
            {
                if (AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(animatable) == null)
                {
                    animatablesWithoutTracks.Add(animatable);
                }
            }
            return animatablesWithoutTracks;
        }
        else
        {
            return new List<IAnimatable>();
        }        
    }

    /// <summary>
    /// Curves to load before recording. Curves for animatables not being recorded are always kept.
    /// For recorded ones, only the part before the start frame is kept, and only under
    /// PlayAnimation.
    /// </summary>
    public List<IMovementCurve> GetAllNonRecordingCurves()
    {
        List<IMovementCurve> movementCurvesToKeep = AnimationManager.Instance.selectedAnimationClip.GetAllCurves();

        if (controlScheme != null)
        {
            List<IMovementCurve> movementCurvesToLoadKeyframesFor = new List<IMovementCurve>();
            var animatablesToRecord = GetRecordingAnimatables(true, true);
            float recordStartTime = (float)startFrame / AnimationManager.Instance.selectedAnimationClip.FPS;
            foreach (var movementCurve in movementCurvesToKeep)
            {
                if (animatablesToRecord.Contains(movementCurve.GetAnimatableDriver().GetAnimatable()))
                {
                    if (controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.PlayAnimation)
                    {
                        // Trim changes the clip's curve object in place.
                        if (movementCurve.GetStartTimeInSeconds() < recordStartTime && (movementCurve.GetStartTimeInSeconds() + movementCurve.GetDurrationInSeconds()) > recordStartTime)
                        {
                            //this curve is part of what WILL be recorded, and it has one foot in starting before, and another leaking beyond. Only the portion before will be kept, so we need to trim it
                            movementCurve.Trim(movementCurve.GetStartTimeInSeconds(), recordStartTime, true);
                            movementCurvesToLoadKeyframesFor.Add(movementCurve);
                        }
                        else if ((movementCurve.GetStartTimeInSeconds() + movementCurve.GetDurrationInSeconds()) <= recordStartTime)
                        {
                            //this curve is part of what WILL be recorded, and it falls all before we start, so what we have is good
                            movementCurvesToLoadKeyframesFor.Add(movementCurve);
                        }

                        //we don't add any keyframes after the start point, because while the animatable is actually receiving values during that time, it won't record them, and therefore we need to fill it
                    }
                }
                else
                {
                    movementCurvesToLoadKeyframesFor.Add(movementCurve);
                }
            }
            return movementCurvesToLoadKeyframesFor;
        }
        return movementCurvesToKeep;
    }

    /// <summary>
    /// Returns null when outputs are disabled around recording. Otherwise it returns the recorded
    /// animatables' curves after the record area end, shifted so that time starts at that end.
    /// </summary>
    public List<IMovementCurve> GetAllPostRecordingMovementCurves(float workAreaEndTimeInSeconds)
    {
        if (controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.DisableOutputsAndNoAnimation)
        {
            return null;
        }

        List<IMovementCurve> movementCurvesToKeep = AnimationManager.Instance.selectedAnimationClip.GetAllCurves();

        //trim any movementcurves whose end point leaks beyond the working area, allow them to be restored to the pre-recording playstate
        if (workAreaEndTimeInSeconds * AnimationManager.Instance.selectedAnimationClip.FPS < AnimationManager.Instance.selectedAnimationClip.durationInFrames)
        {
            List<IMovementCurve> movementCurvesTrimmedForWorkArea = new List<IMovementCurve>();
            foreach (var movementCurve in movementCurvesToKeep)
            {
                //get the segment that exists at the start of this time
                if (movementCurve.FallsInRange(0, workAreaEndTimeInSeconds))
                {
                    movementCurve.Trim(0, workAreaEndTimeInSeconds, true);
                    movementCurvesTrimmedForWorkArea.Add(movementCurve);
                }
            }
            movementCurvesToKeep = movementCurvesTrimmedForWorkArea;
        }

        List<IMovementCurve> postRecordingCurves = new List<IMovementCurve>();
        var animatablesToRecord = GetRecordingAnimatables(true, true);
        foreach (var movementCurve in movementCurvesToKeep)
        {
            if (animatablesToRecord.Contains(movementCurve.GetAnimatableDriver().GetAnimatable()))
            {
                float startTime = (float)AnimationManager.Instance.animationPlayer.RecordAreaEnd / AnimationManager.Instance.selectedAnimationClip.FPS;
                float curveStart = movementCurve.GetStartTimeInSeconds();
                float curveEnd = movementCurve.GetStartTimeInSeconds() + movementCurve.GetDurrationInSeconds();
                if (curveStart < startTime && curveEnd > startTime)
                {
                    //this curve is part of what WILL be recorded, and it has one foot in ending within, and another leaking beyond the recording area. Only the portion after will be kept, so we need to trim it
                    movementCurve.Trim(startTime, curveEnd, true);
                    postRecordingCurves.Add(movementCurve);
                }
                else if (curveStart >= startTime)
                {
                    //this curve is part of what WILL be recorded, and it falls entirely after the recording area, therefore what we have is good
                    movementCurve.OffsetStartTimeInMS(Convert.ToInt64(Math.Round(startTime * 1000.0f)) * -1);
                    postRecordingCurves.Add(movementCurve);
                }
            }
        }

        return postRecordingCurves;
    }

    /// <summary>
    /// Jogs live input each update without recording and without a play time.
    /// </summary>
    public void UpdateWhilePracticing()
    {
        //You should call InitializeRecordingNow() right before UpdateWhileAnimating

        playtimeInSeconds = null;
        //If we are sleeping, that means that this update is a result of a jog we sent out, so don't trigger another jog
        if (sleep)
        {
            sleep = false;
            return;
        }

        //get latest driver targets for the recorder's animatable and jog them
        var jogParams = new Jogger.JogParams(GetAllLiveDriverTargets());
        jogParams.instant = true;
        jogParams.mergeType = MovementManager.MergeType.MergeNewCurvesIntoExistingSequence;

        sleep = true;
        Jogger.SendJog(jogParams);
        sleep = false;
    }

    /// <summary>
    /// Guarded by recordingBegan, so calling it again is harmless. No time-remaining value is
    /// passed.
    /// </summary>
    internal void InitializeRecordingNow()
    {
        if (!recordingBegan)
        {         
            if (controlScheme != null)
            {
                controlScheme.InitializeForRecordingWillBegin(null);
            }
            recordingBegan = true;
        }        
    }

    /// <summary>
    /// Balances InitializeRecordingNow. It only finalizes when a begin actually happened.
    /// </summary>
    public void EndPractice()
    {
        if (recordingBegan)
        {
            if (controlScheme != null)
            {
                controlScheme.FinalizeAtRecordingEnd();
            }
            recordingBegan = false;
        }
    }


    /// <summary>
    /// Call once per play update. It samples and jogs the live targets, and blends them with
    /// existing animation inside the blend windows.
    /// </summary>
    public void UpdateWhileAnimating(float playtimeInSeconds)
    {
        //You should call InitializeRecordingNow() right before UpdateWhileAnimating if its the first time
        // A second update at the same playtime (a recording that starts at once and the frame's
        // update) adds nothing: two samples at one time leave the curve fit nothing to part them.
        if (this.playtimeInSeconds == playtimeInSeconds)
        {
            return;
        }
        this.playtimeInSeconds = playtimeInSeconds;

        //If we are sleeping, that means that this update is a result of a jog we sent out, so don't trigger another jog
        if (sleep)
        {
            sleep = false;
            return;
        }

        if(!recordingBegan)
        {
            if (controlScheme != null)
            {
                // Seconds left until the record area end. This can be negative if play starts
                // after the end.
                float timeTillRecordAreaEnd = (float)AnimationManager.Instance.animationPlayer.RecordAreaEnd / AnimationManager.Instance.selectedAnimationClip.FPS - playtimeInSeconds;
                controlScheme.InitializeForRecordingWillBegin(timeTillRecordAreaEnd);
                // Start time for the exported audio clip.
                beganRecordingTime = playtimeInSeconds;
            }
            recordingBegan = true;
        }

        //if we are wihin the bounds of the recording area
        bool withinRecordingBounds = false;
        // The bounds are inclusive at both ends.
        if (playtimeInSeconds >= (float)AnimationManager.Instance.animationPlayer.RecordAreaStart / AnimationManager.Instance.selectedAnimationClip.FPS &&
            playtimeInSeconds <= (float)AnimationManager.Instance.animationPlayer.RecordAreaEnd / AnimationManager.Instance.selectedAnimationClip.FPS)
        {
            withinRecordingBounds = true;
        }

        if (!withinRecordingBounds && controlScheme.SchemePrePostRecordingBehavior == ControlScheme.PrePostRecordingBehavior.PlayAnimation)
        {
            //we are outside the record area, we have no blending, and we are playing animation - skip this step as nothing can chang
            return;
        }
     
        //get latest driver targets for the recorder's animatable and jog them
        var driverTargets = GetAllLiveDriverTargets();

        // Nothing happens, not even a jog, until the first input arrives in OnFirstInput mode.
        if (!waitForInput && driverTargets.Count > 0)
        {
            bool recordSample = true;
            //dont record if 
            //a. its a solo test map
            //b. working outside the record area and not in blend in or blend out timein
            //c. its a rehersal (pretend) recording
            if (soloedMap != null)
            {
                recordSample = false;
            }
            if (!withinRecordingBounds)
            {
                recordSample = false;
            }
            if (controlScheme.captureBehavior == ControlScheme.CaptureBehavior.Rehersal)
            {
                recordSample = false;
            }

            if(controlScheme.blendInOut)
            {
                // Blending also changes the jogged output, not just the stored samples.
                if ((playtimeInSeconds >= blendIn.x && playtimeInSeconds <= blendIn.y) || (playtimeInSeconds >= blendOut.x && playtimeInSeconds <= blendOut.y))
                {
                    //we are blending, which means that the incoming jog does not represent what we actually want to record
                    //instead, we need to get what the driver would be playing, and compare it to what the jog liveinput said. Then blend them

                    //get the animation driver targets
                    var animationTargets = AnimationManager.Instance.selectedAnimationClip.GetTargetsForPlaytime(playtimeInSeconds);
                    List<IAnimatableDriverTarget> blendedTargets = new List<IAnimatableDriverTarget>();

                    //blend them with the driver target we jogged
                    foreach(var liveTarget in driverTargets)
                    {
                        IAnimatableDriverTarget animTarget = null;
                        foreach(var singleAnimTarget in animationTargets)
                        {
                            // Matches by animatable, and the first match wins. A live target with
                            // no animation target passes through unblended.
                            if (singleAnimTarget.GetAnimatableDriver().GetAnimatable() == liveTarget.GetAnimatableDriver().GetAnimatable())
                            {
                                animTarget = singleAnimTarget;
                                break;
                            }
                        }

                        if (animTarget != null)
                        {
                            //do the blend
                            float percentToKeepAnim = 0;
                            if ((playtimeInSeconds >= blendIn.x && playtimeInSeconds <= blendIn.y))
                            {
                                // Arguments are reversed so the animation weight falls from 1 to 0
                                // across blend-in. For example, halfway through gives 0.5 each.
                                percentToKeepAnim = Mathf.InverseLerp(blendIn.y, blendIn.x, playtimeInSeconds);
                            }
                            else
                            {
                                // During blend-out the animation weight rises from 0 to 1.
                                percentToKeepAnim = Mathf.InverseLerp(blendOut.x, blendOut.y, playtimeInSeconds);
                            }

                            var targetsAndBlendPercentages = new Dictionary<IAnimatableDriverTarget, float>();
                            targetsAndBlendPercentages.Add(liveTarget, (1.0f - percentToKeepAnim));
                            targetsAndBlendPercentages.Add(animTarget, percentToKeepAnim);
                            var blendedLive = DriverTargetBlender.Blend(targetsAndBlendPercentages);

                            blendedTargets.Add(blendedLive);
                        }
                        else
                        {
                            blendedTargets.Add(liveTarget);
                        }                        
                    }

                    //swap the driver target list to the blended list
                    driverTargets = new List<IAnimatableDriverTarget>();
                    driverTargets.AddRange(blendedTargets);
                }
                
            }

            if (recordSample)
            {
                foreach (var driverTarget in driverTargets)
                {
                    // Throws if this animatable was not a key set in the constructor.
                    samples[driverTarget.GetAnimatableDriver().GetAnimatable()].Add(new CurveGenerationSample(playtimeInSeconds, driverTarget));
                }
            }


            var jogParams = new Jogger.JogParams(driverTargets);
            jogParams.instant = true;
            jogParams.mergeType = MovementManager.MergeType.MergeNewCurvesIntoExistingSequence;

            sleep = true;
            Jogger.SendJog(jogParams);
            sleep = false;
        }
    }

    /// <summary>
    /// Targets from the active maps, with null targets left out. These are read with a null driver.
    /// </summary>
    public List<IAnimatableDriverTarget> GetAllLiveDriverTargets()
    {
        List<IAnimatableDriverTarget> driverTargets = new List<IAnimatableDriverTarget>();
        if(controlScheme != null || soloedMap != null)
        {
            var controlMaps = GetAllRecordingMaps();
            foreach (var map in controlMaps)
            {
                var target = map.GetTarget();
                if (target != null)
                {
                    driverTargets.Add(target);
                }
            }
        }
        return driverTargets;
    }

    
    /// <summary>
    /// Ends the take. It stops input signalling, exports audio covering the recorded span,
    /// generates keyframes for each animatable, and registers the tracks plus keyframes as one undo
    /// command.
    /// </summary>
    public void PlayEnded()
    {
        if (waitForInput)
        {
            var controlMaps = GetAllRecordingMaps();
            foreach (var controlMap in controlMaps)
            {
                controlMap.EndSignalOnInput();
            }
        }

        if(controlScheme != null)
        {
            controlScheme.FinalizeAtRecordingEnd();
            if (controlScheme.AudioWasRecorded())
            {
                // Duration is the last play time minus the start. Both are in seconds.
                MediaManager.Instance.ExportRecordedAudioClip(beganRecordingTime, playtimeInSeconds.GetValueOrDefault() - beganRecordingTime);
            }                
        }

        List<AnimationTrackAddedCommandState> addedTracksCommands = new List<AnimationTrackAddedCommandState>();
        List<MultipleCommandWrapper> multiCommands = new List<MultipleCommandWrapper>();

        //create keyframes from the samples and assign them to relevant tracks, creating as needed
        foreach (var animatable in samples.Keys)
        {
            var track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(animatable);
            if (track == null)
            {
                // Tracks are created for animatables that have none, and track-added commands go
                // first in the undo group.
                track = animatable.CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
                AnimationManager.Instance.selectedAnimationClip.AddTrack(track);

                var uiEvent = new JalveVio.Bottango.UI.UIEvent_AnimationTrackCreated(track);
                JalveVio.Core.Events.EventsManager.Instance.SendEvent(uiEvent);

                addedTracksCommands.Add(new AnimationTrackAddedCommandState(track));
            }

            var keyframeGenerator = new SamplesToKeyframesGenerator(samples[animatable], track, CURVE_FIT_ERROR);

            var trackToKeyframes = keyframeGenerator.GenerateKeyframes();
            int playStopFrame = Mathf.RoundToInt(playtimeInSeconds.GetValueOrDefault() * AnimationManager.Instance.selectedAnimationClip.FPS);
            // Clamped so keyframes never go past the record area end.
            if (playStopFrame > AnimationManager.Instance.animationPlayer.RecordAreaEnd)
            {
                playStopFrame = AnimationManager.Instance.animationPlayer.RecordAreaEnd;
            }            

            foreach (var animTrack in trackToKeyframes.Keys)
            {
                MultipleCommandWrapper multiCommand = animTrack.InsertRecordedKeyframes(startFrame, playStopFrame, trackToKeyframes[animTrack]);
                multiCommands.Add(multiCommand);
            }
        }

        List<ICommandState> commands = new List<ICommandState>();
        foreach (var addTrackCommand in addedTracksCommands)
        {
            commands.Add(addTrackCommand);
        }

        foreach (var subCommand in multiCommands)
        {
            commands.Add(subCommand);
        }

        MultipleCommandWrapper command = new MultipleCommandWrapper(commands, "Live Input Recorded");
        StudioUndo.Instance.RegisterCommandState(command);
    }
}
