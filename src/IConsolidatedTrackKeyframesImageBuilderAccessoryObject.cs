/*
 * Three contracts for a consolidated keyframe track view. A data provider supplies frame
 * containers, selection flags, selectables and tracks per frame, reports its frame duration and
 * handles clicks. A frame container exposes its frame index, and accessory objects are positioned
 * between one frame and the next and can be destroyed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

public interface IConsolodatedTrackKeyframesViewDataProvider
{
    int GetFrameDurration();
    IFrameContainer[] GetFrameContainersAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView);
    bool[] GetSelectedFramesAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView);
    void HandleTrackClickPointerDown(IFrameContainer selected);
    List<ISelectable> GetSelectablesForFrame(ConsolidatedTrackKeyframesView consolidatedView, int frame);
    List<BotAnimationTrack> GetAnimationTracksForFrameContainer(IFrameContainer frameContainer);
}
public interface IFrameContainer
{
    int Frame { get; }
}
public interface IConsolidatedTrackKeyframesImageBuilderAccessoryObject
{
    void SetView(IFrameContainer kf, IFrameContainer nextFrame, float xPos, float distanceInContainerBetweenFrames, IConsolodatedTrackKeyframesViewDataProvider dataProvider);
    void Destroy();
}
