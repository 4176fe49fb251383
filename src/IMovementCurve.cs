/*
 * A timed movement for one animatable driver. Its start and duration come in seconds and in
 * milliseconds, and it maps a playback time to a driver target and evaluates for view. It can be
 * range-checked, trimmed, offset and cloned, lists its hardware effectors, and converts to
 * keyframes for a track.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

public interface IMovementCurve
{
    float GetStartTimeInSeconds();
    float GetDurrationInSeconds();

    long GetStartTimeInMS();
    long GetDurrationInMS();
    void TryEnqueueHardwareRequests();

    void EvaluateForView(long playbackTimeInMS);
    IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS);
    void FinishForView();

    bool FallsInRange(float startTime, float endTime);
    void Trim(float startTime, float endTime, bool offsetStartToZero);
    void OffsetStartTimeInMS(long offset);

    IAnimatableDriver GetAnimatableDriver();

    bool HasHardwareEffectors();
    List<IHardwareEffector> GetHardwareEffectors();
    List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack);

    IMovementCurve Clone();
}
