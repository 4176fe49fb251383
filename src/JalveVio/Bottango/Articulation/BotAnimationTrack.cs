/*
 * Holds one animatable's keyframes for a clip in an array indexed by frame, with one slot per
 * frame from 0 up to the clip's duration in frames. It answers timeline questions by scanning that
 * array: which keyframe sits at, before or after a time, and where a play time falls between two
 * keys. The serialized keyframes list is only the saved form. RebuildKeyframeLookup fills the
 * array from it, lazily on the first read of KeyframeLookup, and PrepareForSerialization copies
 * the non-null slots back before saving. Add, remove and move operations write slots directly,
 * then send UI events and update selection sets. Subclasses supply cloning, driver targets and
 * keyframe insertion, which InsertRecordedKeyframes combines into command states.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveVio.Bottango.Articulation
{
    public abstract class BotAnimationTrack : ISelectable
    {
        /// <summary>
        /// Says where a play time sits against the keys, as built by GetTimeframePosition: at home
        /// with no keys, on or held at one key, or between two keys with a fractional position.
        /// </summary>
        public struct TimeframePosition
        {
            public enum UseType
            {
                UseHome,UseKey1,UseNormalizedPositon
            }
            public UseType useType;
            public BotKeyframe botKeyframe1;
            public BotKeyframe botKeyframe2;
            public float normalizedPosition;

            public TimeframePosition(UseType useType = UseType.UseHome)
            {
                this.useType = UseType.UseHome;
                this.normalizedPosition = 0;
                this.botKeyframe1 = null;
                this.botKeyframe2 = null;
            }

            public TimeframePosition(BotKeyframe botKeyframe)
            {
                this.useType = UseType.UseKey1;
                this.normalizedPosition = 0;
                this.botKeyframe1 = botKeyframe;
                this.botKeyframe2 = null;
            }

            /// <summary>
            /// normalizedPosition is the fraction of the way from botKeyframe1 to botKeyframe2,
            /// stored as given without clamping here.
            /// </summary>
            public TimeframePosition(float normalizedPosition, BotKeyframe botKeyframe1, BotKeyframe botKeyframe2)
            {
                this.useType = UseType.UseNormalizedPositon;
                this.normalizedPosition = normalizedPosition;
                this.botKeyframe1 = botKeyframe1;
                this.botKeyframe2 = botKeyframe2;
            }
        }

        /// <summary>
        /// Reports one insertion from SetKeyframeOrGetAnInsert: the keyframe created, or null when
        /// none was, and neighbors that InsertRecordedKeyframes passes on to the added-keyframes
        /// command.
        /// </summary>
        public class KeyframeInsertResult
        {
            public BotKeyframe insertedFrame;
            public KeyframeInsertionNeighbor prevNeighbor;
            public KeyframeInsertionNeighbor nextNeighbor;

            public KeyframeInsertResult(BotKeyframe insertedFrame, KeyframeInsertionNeighbor prevNeighbor, KeyframeInsertionNeighbor nextNeighbor)
            {
                this.insertedFrame = insertedFrame;
                this.prevNeighbor = prevNeighbor;
                this.nextNeighbor = nextNeighbor;
            }
        }

        public IAnimatable animatable;
        public BotAnimationClip parentClip;

        /// <summary>
        /// Between saves this list can be stale, since edits go only to the lookup array;
        /// PrepareForSerialization refreshes it and RebuildKeyframeLookup reads from it.
        /// </summary>
        [JsonProperty]
        private List<BotKeyframe> keyframes = new List<BotKeyframe>();
        /// <summary>
        /// Set by SetUngraphable; while it is true IsGraphable returns false.
        /// </summary>
        [JsonProperty] protected bool ungraphableOverried = false;

        public List<AnimationMarker> markers = new List<AnimationMarker>();
        public string cachedAnimatableName = "";

        /// <summary>
        /// When true, AddKeyframes skips CacheDesiredXForAutoBezier on the added keys and on their
        /// neighbors, while still rebalancing them.
        /// </summary>
        [JsonIgnore] public bool supressRecacheAutoX = false;

        /// <summary>
        /// Indexed by frame number, length durationInFrames + 1, null where no key is set, so a
        /// track holds at most one keyframe per frame.
        /// </summary>
        [JsonIgnore]
        private BotKeyframe[] _keyframeLookup;
        [JsonIgnore]
        public BotKeyframe[] KeyframeLookup
        {
            // Built on first read only; if the clip's duration changes, the array keeps its old
            // length until RebuildKeyframeLookup runs again, and indexing past its end throws
            // IndexOutOfRangeException.
            get
            {
                if(_keyframeLookup == null)
                {
                    RebuildKeyframeLookup(false);
                }
                return _keyframeLookup;
            }
        }

        public abstract BotAnimationTrack CreateClone(BotAnimationClip parentClip);

        public BotAnimationTrack() { }

        public BotAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip)
        {
            this.animatable = animatable;
            this.parentClip = parentClip;
        }

        /// <summary>
        /// Rewrites the list from the non-null slots in ascending frame order, so a saved track
        /// lists its keys sorted by frame.
        /// </summary>
        public virtual void PrepareForSerialization()
        {
            keyframes = new List<BotKeyframe>();
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if(KeyframeLookup[i] != null)
                {
                    keyframes.Add(KeyframeLookup[i]);
                }
            }
        }

        /// <summary>
        /// Returns a new list in ascending frame order; changing that list does not change the
        /// track.
        /// </summary>
        public virtual List<BotKeyframe> GetAllKeyframes()
        {
            List<BotKeyframe> list = new List<BotKeyframe>();
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    list.Add(KeyframeLookup[i]);
                }
            }
            return list;
        }

        public IAnimatableDriver GetAnimatableDriver()
        {
            if(animatable != null)
            {
                return animatable.GetAnimatableDriver();
            }
            return null;
        }

        /// <summary>
        /// Subclasses decide per frame whether to update an existing key or create one and report
        /// it in the result list.
        /// </summary>
        public abstract List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex);
        public virtual IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            return null;
        }

        /// <summary>
        /// Worked example: FPS 30, keys at frames 30 and 60, playTime 1.5. The exact check gives
        /// frame 45, which is empty, so it returns null. The earlier key is frame 30, and 1.5 ≥
        /// 1.0, so the next key is frame 60. The result is InverseLerp(1.0, 2.0, 1.5) = 0.5 between
        /// the two keys.
        /// </summary>
        public TimeframePosition GetTimeframePosition(float playTime, int fps)
        {
            // Clamping to the clip's duration keeps the derived frame index within the lookup's
            // last slot.
            if (playTime > parentClip.DurationInSeconds)
            {
                playTime = parentClip.DurationInSeconds;
            }

            if (GetKeyframeFromExactPlaytime(playTime) != null)
            {
                return new TimeframePosition(GetKeyframeFromExactPlaytime(playTime));
            }

            BotKeyframe keyframeOrEarlier = GetKeyframeOrEarlier(playTime);
            BotKeyframe firstKeyframe = GetFirstKeyframe();

            // Before the first key, the first key stands in as the earlier one; playTime is then
            // less than its time, so nextKeyframe stays null and the result holds the first key's
            // pose.
            if (keyframeOrEarlier == null && firstKeyframe != null)
            {
                keyframeOrEarlier = firstKeyframe;
            }

            BotKeyframe nextKeyframe = null;
            if (keyframeOrEarlier != null && playTime >= ((float)keyframeOrEarlier.Frame / parentClip.FPS))
            {
                nextKeyframe = GetKeyframeAfterKeyframe(keyframeOrEarlier);
            }

            // No keys at all gives the home position.
            if (keyframeOrEarlier == null)
            {
                return new TimeframePosition(TimeframePosition.UseType.UseHome);
            }
            // After the last key, the last key's pose is held.
            if (nextKeyframe == null)
            {
                return new TimeframePosition(keyframeOrEarlier);
            }

            float startPlaytime = (float)keyframeOrEarlier.Frame / fps;
            float endPlaytime = (float)nextKeyframe.Frame / fps;
            // Mathf.InverseLerp clamps its result to 0..1.
            float normalizedPosition = UnityEngine.Mathf.InverseLerp(startPlaytime, endPlaytime, playTime);

            return new TimeframePosition(normalizedPosition, keyframeOrEarlier, nextKeyframe);
        }

        public virtual void HandlePlayStopped() { }

        public virtual List<IMovementCurve> GetAllCurves()
        {
            List<IMovementCurve> curves = new List<IMovementCurve>();

            // Each key with a later key yields the curves that the subclass builds for that pair;
            // a lone key or an empty track yields an empty list.
            if (HasTwoOrMoreKeyframes())
            {
                for (int i = 0; i < KeyframeLookup.Length; i++)
                {
                    if (KeyframeLookup[i] != null)
                    {
                        BotKeyframe nextKeyframe = GetKeyframeAfterKeyframe(KeyframeLookup[i]);
                        if (nextKeyframe != null)
                        {
                            curves.AddRange(GetMovementCurvesForKeyframes(KeyframeLookup[i], nextKeyframe));
                        }
                    }
                }
            }
            return curves;
        }

        protected virtual List<IMovementCurve> GetMovementCurvesForKeyframes(BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            return new List<IMovementCurve>();
        }

        /// <summary>
        /// Frames below 0 or above durationInFrames throw IndexOutOfRangeException here, as in
        /// every method that indexes the array directly.
        /// </summary>
        public BotKeyframe GetKeyframeFromFrame(int frame)
        {
            return KeyframeLookup[frame];
        }

        public (BotKeyframe prevFrame, BotKeyframe nextFrame) GetKeyframeNeighbors(BotKeyframe keyframe)
        {
            BotKeyframe prevFrame = GetKeyframeBeforeKeyframe(keyframe);
            BotKeyframe nextFrame = GetKeyframeAfterKeyframe(keyframe);
            return (prevFrame, nextFrame);
        }

        /// <summary>
        /// Returns a keyframe only when playTime falls on a frame, to a hundredth of a frame (the
        /// float error of frame / FPS). Any other remainder gives null, so callers fall back to the
        /// earlier or later searches.
        /// </summary>
        public BotKeyframe GetKeyframeFromExactPlaytime(float playTime)
        {
            if(playTime < 0)
            {
                UnityEngine.Debug.Log(playTime);
            }
            // Rounding to two places absorbs float noise, so 14.9999 becomes 15. Example at 30
            // FPS: playTime 0.5 gives 15.00, which reads slot 15; playTime 0.51 gives 15.3, whose
            // remainder 0.3 returns null.
            float exactFrame = (float)Math.Round(playTime * parentClip.FPS, 2);
            if(exactFrame % 1 > 0.0f)
            {
                return null;
            }
            return KeyframeLookup[UnityEngine.Mathf.FloorToInt(exactFrame)];
        }

        public BotKeyframe GetKeyframeOrEarlier(float playTime)
        {
            if(GetKeyframeFromExactPlaytime(playTime) != null)
            {
                return GetKeyframeFromExactPlaytime(playTime);
            }

            // playTime / (1 / FPS) equals playTime × FPS, and the floor gives the frame at or just
            // before the time; the scan then walks down to frame 0. Example: 0.51 s at 30 FPS
            // starts at slot 15.
            for (int i = UnityEngine.Mathf.FloorToInt(playTime / (1f / parentClip.FPS)); i >= 0; i--)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        public BotKeyframe GetKeyframeOrLater(float playTime)
        {
            if (GetKeyframeFromExactPlaytime(playTime) != null)
            {
                return GetKeyframeFromExactPlaytime(playTime);
            }

            // The scan starts at the floored frame and walks up, so a key on that frame counts as
            // later. For example, at 30 FPS and 0.51 s, a key at frame 15 is returned.
            for (int i = UnityEngine.Mathf.FloorToInt(playTime / (1f / parentClip.FPS)); i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The scan runs from the next frame to the end of the array. Only the given keyframe's
        /// Frame is used to start it.
        /// </summary>
        public BotKeyframe GetKeyframeAfterKeyframe(BotKeyframe keyframe)
        {
            for (int i = keyframe.Frame + 1; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// When a key sits on targetFrame, that key is skipped and the one before it is returned;
        /// otherwise the search falls back to the nearest key at or before the frame's time.
        /// </summary>
        public BotKeyframe GetKeyframeBeforeFrame(int targetFrame)
        {
            BotKeyframe keyframe = GetKeyframeFromFrame(targetFrame);
            if(keyframe != null)
            {
                return GetKeyframeBeforeKeyframe(keyframe);
            }
            else
            {
                return GetKeyframeOrEarlier((float)targetFrame / parentClip.FPS);
            }

        }

        /// <summary>
        /// Mirrors GetKeyframeBeforeFrame: a key on targetFrame is skipped, otherwise the nearest
        /// key at or after the frame's time is returned.
        /// </summary>
        public BotKeyframe GetKeyframeAfterFrame(int targetFrame)
        {
            BotKeyframe keyframe = GetKeyframeFromFrame(targetFrame);
            if (keyframe != null)
            {
                return GetKeyframeAfterKeyframe(keyframe);
            }
            else
            {
                return GetKeyframeOrLater((float)targetFrame / parentClip.FPS);
            }
        }

        /// <summary>
        /// An empty or all-null lookup gives false.
        /// </summary>
        public bool HasKeyframes()
        {
            return GetFirstKeyframe() != null;
        }

        /// <summary>
        /// Returns as soon as a second key is seen rather than counting the whole array.
        /// </summary>
        public bool HasTwoOrMoreKeyframes()
        {
            int count = 0;
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    count++;
                }
                if (count == 2)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetKeyframeCount()
        {
            int count = 0;
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    count++;
                }
            }
            return count;
        }

        public BotKeyframe GetFirstKeyframe()
        {
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        public BotKeyframe GetKeyframeBeforeKeyframe(BotKeyframe keyframe)
        {
            for (int i = keyframe.Frame - 1; i >= 0; i--)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Compares by reference against the first non-null slot; an empty track gives false.
        /// </summary>
        public bool KeyframeIsFirstKeyframe(BotKeyframe keyframe)
        {
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i] == keyframe;
                }
            }
            return false;
        }

        public BotKeyframe GetLastKeyframe()
        {
            for (int i = KeyframeLookup.Length - 1; i >= 0; i--)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Compares by reference against the last non-null slot; an empty track gives false.
        /// </summary>
        public bool KeyframeIsLastKeyframe(BotKeyframe keyframe)
        {
            for (int i = KeyframeLookup.Length - 1; i >= 0; i--)
            {
                if (KeyframeLookup[i] != null)
                {
                    return KeyframeLookup[i] == keyframe;
                }
            }
            return false;
        }

        /// <summary>
        /// With strictReferenceEquality, only keyframes that actually occupy their Frame slot in
        /// this track are cleared, reported and deregistered, and the others are dropped. Without
        /// it, the slot at each keyframe's Frame is set to null.
        /// </summary>
        public void RemoveKeyframes(List<BotKeyframe> keyframes, bool strictReferenceEquality = false)
        {
            if (strictReferenceEquality)
            {
                List<BotKeyframe> confirmedKeyframe = new List<BotKeyframe>();
                foreach (BotKeyframe keyframe in keyframes)
                {
                    if (KeyframeLookup[keyframe.Frame] == keyframe)
                    {
                        confirmedKeyframe.Add(keyframe);
                    }
                }
                // A new list is assigned, so the caller's list is left unchanged.
                keyframes = new List<BotKeyframe>();
                keyframes.AddRange(confirmedKeyframe);
            }

            foreach (BotKeyframe keyframe in keyframes)
            {
                KeyframeLookup[keyframe.Frame] = null;
            }

            // The removal event and the deregistration both use the same list as the slot
            // clearing.
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UI.UIEvent_AnimationKeyframesRemovedFromTrack(this, keyframes));

            List<ISelectable> selectables = new List<ISelectable>();
            foreach (BotKeyframe keyframe in keyframes)
            {
                selectables.Add(keyframe);
            }
            StudioSelectionManager.Instance.KeyframeSelectionSet.DeregisterSelectables(selectables);
        }

        /// <summary>
        /// Keys on frames above lastValidFrame go through RemoveKeyframes, so the events and
        /// selection updates follow; the removed keys are returned to the caller.
        /// </summary>
        public virtual List<BotKeyframe> TrimKeyframesAfterFrame(int lastValidFrame)
        {
            List<BotKeyframe> keyframesToRemove = new List<BotKeyframe>();
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null && i > lastValidFrame)
                {
                    keyframesToRemove.Add(KeyframeLookup[i]);
                }
            }
            RemoveKeyframes(keyframesToRemove);
            return keyframesToRemove;

        }

        protected virtual BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            return null;
        }

        /// <summary>
        /// A key whose frame is already taken is merged into the existing object by
        /// ReplaceDataFromNewKeyframe, so the stored reference stays the same; only keys on empty
        /// frames are placed. Each group gets its own event.
        /// </summary>
        public void AddKeyframes(List<BotKeyframe> targetKeyframes)
        {
            List<BotKeyframe> updatedKeyframes = new List<BotKeyframe>();
            List<BotKeyframe> keyframesToAdd = new List<BotKeyframe>();

            foreach (BotKeyframe targetKeyframe in targetKeyframes)
            {
                BotKeyframe existingKeyfram = GetKeyframeFromFrame(targetKeyframe.Frame);
                if (existingKeyfram != null)
                {
                    existingKeyfram.ReplaceDataFromNewKeyframe(targetKeyframe);
                    updatedKeyframes.Add(existingKeyfram);
                }
                else
                {
                    keyframesToAdd.Add(targetKeyframe);
                }
            }

            // All slots are filled before the rebalance loop, so neighbor lookups there see every
            // new key.
            foreach (BotKeyframe targetKeyframe in keyframesToAdd)
            {
                KeyframeLookup[targetKeyframe.Frame] = targetKeyframe;
            }

            //if we're adding a frame for movement, we need to rebalanace its auto bezier
            foreach (BotKeyframe targetKeyframe in targetKeyframes)
            {
                if (targetKeyframe is MovementKeyframe)
                {
                    BotKeyframe neighbor1 = GetKeyframeBeforeKeyframe(targetKeyframe);
                    BotKeyframe neighbor2 = GetKeyframeAfterKeyframe(targetKeyframe);
                    // When a key has neighbors on both sides, ReballanceAutoBezier(false) is
                    // skipped for it and for its neighbors. Only a key at an end of the track, or
                    // a lone key, is rebalanced here, while desired-X caching runs either way
                    // unless supressRecacheAutoX is set.
                    bool forceFullBalance = neighbor1 != null && neighbor2 != null;
                    if (!forceFullBalance)
                    {
                        (targetKeyframe as MovementKeyframe).ReballanceAutoBezier(false);
                    }
                    if (!supressRecacheAutoX)
                        (targetKeyframe as MovementKeyframe).CacheDesiredXForAutoBezier();


                    if (neighbor1 != null && neighbor1 is MovementKeyframe)
                    {
                        if (!forceFullBalance)
                        {
                            (neighbor1 as MovementKeyframe).ReballanceAutoBezier(false);
                        }
                        if (!supressRecacheAutoX)
                            (neighbor1 as MovementKeyframe).CacheDesiredXForAutoBezier();
                    }
                    if (neighbor2 != null && neighbor2 is MovementKeyframe)
                    {
                        if (!forceFullBalance)
                        {
                            (neighbor2 as MovementKeyframe).ReballanceAutoBezier(false);
                        }
                        if (!supressRecacheAutoX)
                            (neighbor2 as MovementKeyframe).CacheDesiredXForAutoBezier();
                    }
                }
            }

            if(keyframesToAdd.Count > 0)
                JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UI.UIEvent_AnimationKeyframesAddedToTrack(this, keyframesToAdd));

            if (updatedKeyframes.Count > 0)
                JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UI.UIEvent_AnimationKeyframesChanged(this, updatedKeyframes, false));
        }

        /// <summary>
        /// Called from the Frame setter of an initialized keyframe in a track. The old slot is
        /// cleared only if this keyframe still holds it, so a key already moved into that slot is
        /// not erased; then newIndex is overwritten, replacing any keyframe there.
        /// </summary>
        public void MoveKeyframe(BotKeyframe keyframe, int newIndex)
        {
            if (KeyframeLookup[keyframe.Frame] == keyframe)
            {
                KeyframeLookup[keyframe.Frame] = null;
            }
            KeyframeLookup[newIndex] = keyframe;
            keyframe.DirectSetFrame(newIndex);
        }

        public virtual void RebuildKeyframeLookup(bool saveCurrentLookupState)
        {
            if (saveCurrentLookupState)
                PrepareForSerialization();

            // A new array sized to the clip's current length is built each time. With
            // saveCurrentLookupState, the current slots are first copied to keyframes, so unsaved
            // edits survive the rebuild. A key whose Frame is above durationInFrames throws here.
            _keyframeLookup = new BotKeyframe[parentClip.durationInFrames + 1];
            foreach (BotKeyframe keyframe in keyframes)
            {
                _keyframeLookup[keyframe.Frame] = keyframe;
            }
        }

        /// <summary>
        /// Linear search; returns the first marker on that frame, or null.
        /// </summary>
        public AnimationMarker GetMarkerForFrame(int frame)
        {
            foreach (AnimationMarker marker in markers)
            {
                if (marker.frame == frame)
                {
                    return marker;
                }
            }
            return null;
        }

        /// <summary>
        /// Through this path a frame gets at most one marker; null is returned when it already has
        /// one, and no event is sent.
        /// </summary>
        public AnimationMarker AddMarker(int frame)
        {
            if (GetMarkerForFrame(frame) == null)
            {
                AnimationMarker markerToAdd = new AnimationMarker(frame, this);
                markers.Add(markerToAdd);

                JalveVio.Core.Events.EventsManager.Instance.SendEvent(
                    new UI.UIEvent_AnimationMarkersAdded(new List<AnimationMarker> { markerToAdd }));
                return markerToAdd;
            }
            return null;
        }

        /// <summary>
        /// Markers already present are not added twice, but the event lists every marker passed in.
        /// </summary>
        public void RestoreMarkers(List<AnimationMarker> markersToRestore)
        {
            foreach (AnimationMarker marker in markersToRestore)
            {
                if (!markers.Contains(marker))
                {
                    markers.Add(marker);
                }
            }

            JalveVio.Core.Events.EventsManager.Instance.SendEvent(
                        new UI.UIEvent_AnimationMarkersAdded(markersToRestore));
        }

        /// <summary>
        /// Every passed marker is removed from the selection and deregistered, even one not found
        /// in this track.
        /// </summary>
        public void DeleteMarkers(List<AnimationMarker> markersToDelete)
        {
            List<ISelectable> selectables = new List<ISelectable>();

            foreach (AnimationMarker marker in markersToDelete)
            {
                if (markers.Contains(marker))
                {
                    markers.Remove(marker);
                }
                selectables.Add(marker);
            }

            StudioSelectionManager.Instance.AnimationMakerSelectionSet.RemoveFromSelection(selectables);
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.DeregisterSelectables(selectables);

            JalveVio.Core.Events.EventsManager.Instance.SendEvent(
                        new UI.UIEvent_AnimationMarkersRemoved(markersToDelete));
        }

        /// <summary>
        /// Replaces the list with a new sorted one. OrderBy is stable, so markers on the same frame
        /// keep their relative order.
        /// </summary>
        public void SortMarkers()
        {
            markers = markers.OrderBy(o => o.frame).ToList();
        }

        /// <summary>
        /// A track that the clip reports as invalid is not graphable, whatever the override flag
        /// says.
        /// </summary>
        public virtual bool IsGraphable()
        {
            if(parentClip.GetInvalidAnimationTracks().Contains(this))
            {
                return false;
            }
            return !ungraphableOverried;
        }

        /// <summary>
        /// Replaces the keys inside recordingStartFrame..recordingEndFrame (inclusive) with the
        /// recorded keys and pins the pose just outside the range with new keys. It returns one
        /// wrapper of remove, add and edit command states, which are built after the track has
        /// already been changed.
        /// </summary>
        public virtual MultipleCommandWrapper InsertRecordedKeyframes(int recordingStartFrame, int recordingEndFrame, List<BotKeyframe> keyframesFromRecording)
        {
            Dictionary<BotAnimationTrack, List<BotKeyframe>> insertedKeyframesPerTrack = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            insertedKeyframesPerTrack.Add(this, new List<BotKeyframe>());
            List<KeyframeInsertionNeighbor> neighborsToCheck = new List<KeyframeInsertionNeighbor>();

            //find the driver targets just outside the recorded range
            IAnimatableDriverTarget prevLeftKeyTarget = null;
            IAnimatableDriverTarget nextRightKeyTarget = null;
            if(recordingStartFrame > 0)
            {
                // Both boundary targets are sampled before any edit, so keys written at start − 1
                // and end + 1 reproduce the pose from before the recording. At frame 0 or at the
                // clip's end there is no boundary key.
                prevLeftKeyTarget = GetDriverTarget(((float)(recordingStartFrame - 1)/parentClip.FPS));
            }
            if (recordingEndFrame < parentClip.durationInFrames)
            {
                nextRightKeyTarget = GetDriverTarget(((float)(recordingEndFrame + 1) / parentClip.FPS));
            }

            //first record all the existing keys from within the recorded range
            List<BotKeyframe> keyframesToRemove = new List<BotKeyframe>();
            for (int i = 0; i < KeyframeLookup.Length; i++)
            {
                if (KeyframeLookup[i] != null)
                {
                    BotKeyframe keyframe = KeyframeLookup[i];
                    // An existing key in the range is kept only when a recorded key shares its
                    // frame; that key is edited further down instead of being removed.
                    if (keyframe.Frame >= recordingStartFrame && keyframe.Frame <= recordingEndFrame)
                    {
                        bool keyframesIncludesNewFrame = false;
                        foreach (BotKeyframe newKeyframe in keyframesFromRecording)
                        {
                            if (newKeyframe.Frame == keyframe.Frame)
                            {
                                keyframesIncludesNewFrame = true;
                                break;
                            }
                        }

                        if (!keyframesIncludesNewFrame)
                        {
                            keyframesToRemove.Add(keyframe);
                        }
                    }
                }
            }

            RemoveKeyframes(keyframesToRemove);
            Dictionary<BotAnimationTrack, List<BotKeyframe>> removedKeyframesPerTrack = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            removedKeyframesPerTrack.Add(this, keyframesToRemove);
            ICommandState removeKeyframesCommmand = new KeyframesRemovedCommandState(removedKeyframesPerTrack, new List<KeyframeInsertionNeighbor>(), false);

            //then add new keys AFTER to avoid auto bezier issues
            List<ICommandState> editCommandStates = new List<ICommandState>();
            List<BotKeyframe> framesToInsert = new List<BotKeyframe>();
            foreach (BotKeyframe keyframe in keyframesFromRecording)
            {
                // Recorded keys on frames that are still occupied are merged into the existing
                // keyframe, and each merge returns its command state. Keys on empty frames are
                // collected for AddKeyframes.
                BotKeyframe oldKeyframe = GetKeyframeFromFrame(keyframe.Frame);
                if (oldKeyframe != null)
                {
                    editCommandStates.Add(oldKeyframe.ReplaceDataFromNewKeyframe(keyframe));
                }
                else
                {
                    framesToInsert.Add(keyframe);
                }
            }

            MultipleCommandWrapper editedFramesMultiCommand = new MultipleCommandWrapper(editCommandStates, "edited wrapper");
            AddKeyframes(framesToInsert);
            insertedKeyframesPerTrack[this].AddRange(keyframesFromRecording);

            //left driver target
            if (prevLeftKeyTarget != null && recordingStartFrame > 0)
            {
                List<KeyframeInsertResult> results = SetKeyframeOrGetAnInsert(prevLeftKeyTarget, recordingStartFrame - 1, null);
                foreach (KeyframeInsertResult result in results)
                {
                    if(result.insertedFrame != null)
                    {
                        insertedKeyframesPerTrack[this].Add(result.insertedFrame);
                    }

                    if(result.prevNeighbor != null)
                    {
                        neighborsToCheck.Add(result.prevNeighbor);
                    }
                }
            }

            //right driver target
            if (nextRightKeyTarget != null && recordingEndFrame < parentClip.durationInFrames)
            {
                List<KeyframeInsertResult> results = SetKeyframeOrGetAnInsert(nextRightKeyTarget, recordingEndFrame + 1, null);
                foreach (KeyframeInsertResult result in results)
                {
                    if (result.insertedFrame != null)
                    {
                        insertedKeyframesPerTrack[this].Add(result.insertedFrame);
                    }

                    if (result.nextNeighbor != null)
                    {
                        neighborsToCheck.Add(result.nextNeighbor);
                    }
                }
            }

            KeyframesAddedCommandState keyframesAddedCommand = new KeyframesAddedCommandState(insertedKeyframesPerTrack, neighborsToCheck);

            // The wrapper holds the states in the order remove, add, edit.
            List<ICommandState> commandStates = new List<ICommandState>();
            commandStates.Add(removeKeyframesCommmand);
            commandStates.Add(keyframesAddedCommand);
            commandStates.Add(editedFramesMultiCommand);
            return new MultipleCommandWrapper(commandStates, "record track sub command");
        }

        /// <summary>
        /// Makes IsGraphable return false for this track; nothing here clears it again.
        /// </summary>
        public virtual void SetUngraphable()
        {
            ungraphableOverried = true;
        }
    }
}
