/*
 * Draws the span from one keyframe to the next as a color gradient. SetView stretches this
 * RectTransform across the span, samples the keyframe's dimensional track at the start and end
 * frame times, converts both driver targets to colors, and puts them on the gradient's two
 * vertices. It hides itself when there is no next frame or no matching track, and shows itself
 * again on a later call that has both.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Gradient = UnityEngine.UI.Extensions.Gradient;

public class ColorKeyframeAccessoryObject : MonoBehaviour, IConsolidatedTrackKeyframesImageBuilderAccessoryObject
{
    [SerializeField]
    Gradient gradient;

    RectTransform rt;

    public void Destroy() 
    {
        Destroy(gameObject);
    }

    public void SetView(IFrameContainer kf, IFrameContainer nextFrame, float xPos, float distanceInContainerBetweenFrames, IConsolodatedTrackKeyframesViewDataProvider dataProvider)
    {
        // The last keyframe has no following span, so its accessory is hidden.
        if(nextFrame == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        if (rt == null)
            rt = transform as RectTransform;

        rt.anchoredPosition = new Vector2(xPos, rt.anchoredPosition.y);
        rt.sizeDelta = new Vector2(distanceInContainerBetweenFrames, rt.sizeDelta.y);

        float fps = AnimationManager.Instance.selectedAnimationClip.FPS;

        // Frames become seconds for GetDriverTarget; frame 45 at 30 fps gives 1.5.
        float startTime = kf.Frame / fps;
        float endTime = nextFrame.Frame / fps;

        var matchingTracks = dataProvider.GetAnimationTracksForFrameContainer(kf);
        if (matchingTracks.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        
        // Only the first matching track is read, through its parent dimensional track.
        DimensionalAnimationTrack dimensionalAnimationTrack = (matchingTracks[0] as MovementAnimationTrack).parentDimensionalTrack;
        Color startColor = ColorDriverTargetUtil.DimensionalTargetToColor(dimensionalAnimationTrack.GetDriverTarget(startTime) as DimensionalMovementDriverTarget);
        Color endColor = ColorDriverTargetUtil.DimensionalTargetToColor(dimensionalAnimationTrack.GetDriverTarget(endTime) as DimensionalMovementDriverTarget);

        if(gradient.Vertex1 != startColor)
            gradient.Vertex1 = startColor;
        
        if (gradient.Vertex2 != endColor)
            gradient.Vertex2 = endColor;
    }
}
