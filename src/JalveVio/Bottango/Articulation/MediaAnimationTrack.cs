/*
 * Plays a media effector from keys: each key starts the media at its frame, and the media runs for
 * the effector's length or until the next key, whichever comes first. GetDriverTarget maps a play
 * time to a key and a local time into the media. GetAllCurves turns each key into a curve in
 * milliseconds, cut at the next key and at the clip's end. SetMute forwards muting to the driver,
 * and for an audio effector GetDriverTarget then returns null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class MediaAnimationTrack : BotAnimationTrack
    {
        [JsonIgnore] public bool muted = false;

        public MediaAnimationTrack() { }

        public MediaAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
        {

        }

        /// <summary>
        /// Example: FPS 30, key at frame 30, media length 2 s. At playTime 2.5 the local time is
        /// 2.5 − 1.0 = 1.5 ≤ 2, so the media plays at 1.5 s. At 3.5 the local time is 2.5 &gt; 2,
        /// so the target is empty, with a null keyframe and time 0.
        /// </summary>
        public override IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            if(muted && animatable is BotAudioEffector)
            {
                return null;
            }

            BotMediaAnimatableDriver driver = GetAnimatableDriver() as BotMediaAnimatableDriver;
            BotMediaEffector bme = animatable as BotMediaEffector;
            TimeframePosition timeframePosition = GetTimeframePosition(playTime, parentClip.FPS);
            switch (timeframePosition.useType)
            {
                case TimeframePosition.UseType.UseHome:
                    return new MediaDriverTarget(driver, null, 0);
                case TimeframePosition.UseType.UseKey1:
                    // UseKey1 also comes before the first key, where the first key stands in; the
                    // time is then earlier than the key, so nothing plays.
                    if (playTime >= (float)timeframePosition.botKeyframe1.Frame / parentClip.FPS)
                    {
                        float localPlayTime = playTime - ((float)(timeframePosition.botKeyframe1.Frame) / parentClip.FPS);
                        if (localPlayTime <= bme.length)
                            return new MediaDriverTarget(driver, timeframePosition.botKeyframe1 as MediaKeyframe, localPlayTime);
                    }
                    return new MediaDriverTarget(driver, null, 0);
                case TimeframePosition.UseType.UseNormalizedPositon:
                    // Only the earlier key plays between two keys, so the next key takes over once
                    // it is reached.
                    float localPlayTimeBetweenKeys = playTime - ((float)(timeframePosition.botKeyframe1.Frame) / parentClip.FPS);
                    if (localPlayTimeBetweenKeys <= bme.length)
                    {
                        return new MediaDriverTarget(driver, timeframePosition.botKeyframe1 as MediaKeyframe, localPlayTimeBetweenKeys);
                    }
                    return new MediaDriverTarget(driver, null, 0f);

            }
            return new MediaDriverTarget(driver, null, 0);
        }

        /// <summary>
        /// An occupied frame is left untouched and reports nothing. Otherwise a new key is reported
        /// with no neighbors and is not written into the lookup here.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            if(GetKeyframeFromFrame(frame) != null)
            {
                return new List<KeyframeInsertResult>();
            }

            BotKeyframe keyframe = GetInsertedKeyframe(driverTarget, frame) as MediaKeyframe;
            List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
            results.Add(new KeyframeInsertResult(keyframe, null, null));
            return results;
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            // The new key always spans the effector's full length, and the driver target is not
            // read.
            MediaKeyframe mediaKeyframe = new MediaKeyframe(this, frame, (animatable as BotMediaEffector).length);
            return mediaKeyframe;
        }

        public override void HandlePlayStopped()
        {
            base.HandlePlayStopped();
            BotMediaAnimatableDriver driver = GetAnimatableDriver() as BotMediaAnimatableDriver;
            driver.HandleStop();
        }

        public override List<IMovementCurve> GetAllCurves()
        {
            List<IMovementCurve> curves = new List<IMovementCurve>();

            List<BotKeyframe> keyframes = GetAllKeyframes();
            foreach (BotKeyframe keyframe in keyframes)
            {
                BotKeyframe nextKeyframe = GetKeyframeAfterKeyframe(keyframe);
                // Example: FPS 30, key at frame 30 starts at 1000 ms with a 2000 ms length. A next
                // key at frame 45 (1500 ms) cuts it to 500 ms. With a 60-frame clip ending at 2000
                // ms, a key at frame 50 starts at 1667 ms and is cut to 333 ms.
                long startTime = System.Convert.ToInt64(((float)keyframe.Frame / parentClip.FPS) * 1000f);
                long duration = System.Convert.ToInt64(((animatable as BotMediaEffector).length) * 1000f);
                if (nextKeyframe != null)
                {
                    long nextKeyframeEndTime = System.Convert.ToInt64(((float)(nextKeyframe.Frame) / parentClip.FPS) * 1000f);

                    if (nextKeyframeEndTime < startTime + duration)
                    {
                        duration = nextKeyframeEndTime - startTime;
                    }
                }

                long clipEnd = System.Convert.ToInt64(((float)parentClip.durationInFrames / parentClip.FPS) * 1000d);

                if (startTime + duration > clipEnd)
                {
                    duration = clipEnd - startTime;
                }


                MediaMovementCurve curve = new MediaMovementCurve(this, startTime, duration, null);
                // The driver expands this reference curve into the curves that are added.
                curves.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(curve, true));
            }

            return curves;
        }


        /// <summary>
        /// Each key is cloned against the new track and added through AddKeyframes, so the clone's
        /// lookup is sized by its own parent clip; muted is not copied.
        /// </summary>
        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            MediaAnimationTrack track = new MediaAnimationTrack(animatable, parentClip);
            List<BotKeyframe> newKeyframes = new List<BotKeyframe>();
            List<BotKeyframe> keyframes = GetAllKeyframes();
            foreach (BotKeyframe keyframe in keyframes)
            {
                newKeyframes.Add(keyframe.CreateClone(track));
            }
            track.AddKeyframes(newKeyframes);
            return track;
        }

        /// <summary>
        /// The driver is told first, then the flag that GetDriverTarget checks is set.
        /// </summary>
        public void SetMute(bool muted)
        {
            BotMediaAnimatableDriver driver = GetAnimatableDriver() as BotMediaAnimatableDriver;
            driver.HandleMute(muted);
            this.muted = muted;
        }

        /// <summary>
        /// Media tracks are never graphable, and the base checks are not run.
        /// </summary>
        public override bool IsGraphable()
        {
            return false;
        }
    }
}
