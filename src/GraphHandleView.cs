using JalveVio.Bottango.UI;
using UnityEngine;

/// <summary>
/// Places the two tangent handles of one keyframe in a graph track, from the keyframe's position
/// shifted by its tangents.
/// </summary>
public class GraphHandleView
{
    private MovementKeyframe keyframe;
    private GraphTrackHandlesView parentView;
    private TimeStampView timeStampView;

    public GraphHandleView(MovementKeyframe keyframe, GraphTrackHandlesView parentView, TimeStampView timeStampView)
    {
        this.keyframe = keyframe;
        this.parentView = parentView;
        this.timeStampView = timeStampView;
    }

    /// <summary>
    /// The first keyframe has no in handle and the last no out handle.
    /// </summary>
    public (Vector2?, Vector2?) GetHandlePositions(bool isFirst, bool isLast)
    {
        Vector2 keyframePosition = parentView.GetKeyframePosition(keyframe);
        float yHeight = parentView.yMinMax.y - parentView.yMinMax.x;
        Vector2? inPosition = null;
        Vector2? outPosition = null;
        if (!isFirst)
        {
            inPosition = keyframePosition + new Vector2(timeStampView.GetRectTransformPositionFromPlaytime(keyframe.InTangent.X, true), keyframe.InTangent.Y * yHeight);
        }
        if (!isLast)
        {
            outPosition = keyframePosition + new Vector2(timeStampView.GetRectTransformPositionFromPlaytime(keyframe.OutTangent.X, true), keyframe.OutTangent.Y * yHeight);
        }
        return (inPosition, outPosition);
    }
}
