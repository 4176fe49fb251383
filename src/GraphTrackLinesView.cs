/*
 * Draws a graph track's curve as one Bezier segment per pair of neighbouring keyframes, spread
 * over a pool of TrackLineImageBuilder renderers so that no renderer goes past a vertex cap. Draw
 * works out how many renderers are needed and, for a movement track without a parent dimensional
 * track, a maximum slope from the driver's speed. It then builds per-renderer curve and x-position
 * lists, grows or shrinks the pool to match, and hands each renderer its data before marking it
 * dirty. Configure and UpdateYMinMax must be called before Draw.
 */
using BotTangoSerial;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class GraphTrackLinesView : MonoBehaviour
{
    [SerializeField] private TimeStampView timeStampView;
    [SerializeField] private AnimationTrackColors colors;
    [SerializeField] private Sprite errorableSprite;
    [SerializeField] private Sprite solidSprite;
    [SerializeField] private TrackLineImageBuilder lineTemplate;
    [SerializeField] private Transform lineSpawnParent;

    private ConsolidatedGraphTrackKeyframesView graphTrackView;

    private List<TrackLineImageBuilder> instantiatedRenderers = new List<TrackLineImageBuilder>();
    private Vector2 yMinMax;
    /// <summary>
    /// With 392 vertices per curve this allows 60000 / 392 = 153 curves per renderer, so 400
    /// keyframes need ceil(400 / 153) = 3 renderers.
    /// </summary>
    private const int MAX_VTRX_PER_RENDERER = 60000;

    public void Configure(ConsolidatedGraphTrackKeyframesView graphTrackView)
    {
        this.graphTrackView = graphTrackView;
    }

    public void UpdateYMinMax(Vector2 yMinMax)
    {
        this.yMinMax = yMinMax;
    }

    public void Draw()
    {
        int vtxPerCurve = 392;
        int maxCurvesPerRenderer = Mathf.FloorToInt(MAX_VTRX_PER_RENDERER / vtxPerCurve);
        int rendererCount = Mathf.CeilToInt((float)graphTrackView.track.GetKeyframeCount() / maxCurvesPerRenderer);

        float? maxSpeed = null;
        // The speed limit is looked up only for a movement track with no parent dimensional track;
        // every other track draws with the slope check off.
        if (graphTrackView.track is MovementAnimationTrack && (graphTrackView.track as MovementAnimationTrack).parentDimensionalTrack == null)
        {
            maxSpeed = graphTrackView.track.GetAnimatableDriver().GetMaximumSpeedOfMoveInSeconds(graphTrackView.track.GetAnimatableDriver().GetMinimumTarget(),
                                                                                                 graphTrackView.track.GetAnimatableDriver().GetMaximumTarget());
        }

        float yHeight = yMinMax.y - yMinMax.x;
        float maxSlope = 0;
        bool invalidIfSlopeGreater = true;
        if (maxSpeed != null)
        {

            // The speed value is turned into a horizontal span, and the slope limit is the full
            // vertical range over that span. Example: yHeight 200 over a span of 100 gives
            // maxSlope 2. A span of zero or less turns the check off.
            float maxSpeedInWorldSpace = timeStampView.GetRectTransformPositionFromPlaytime((float)maxSpeed, true);
            if (maxSpeedInWorldSpace > 0)
            {
                maxSlope = yHeight / maxSpeedInWorldSpace;
                invalidIfSlopeGreater = true;
            }
            else
            {
                invalidIfSlopeGreater = false;
            }
        }
        else
        {
            invalidIfSlopeGreater = false;
        }

        List<List<BezierCurve>> curvesForAllRenderers = new List<List<BezierCurve>>();
        List<List<float>> xPosForAllRenderers = new List<List<float>>();
        for (int i = 0; i < rendererCount; i++)
        {
            curvesForAllRenderers.Add(new List<BezierCurve>()); 
            xPosForAllRenderers.Add(new List<float>());
        }


        // Curves fill renderers in keyframe order, and the next renderer starts once the current
        // one holds maxCurvesPerRenderer curves.
        int rendererIndex = 0;
        int curvesOnThisRenderer = 0;
        // keyframes is indexed by frame with empty slots, so the index i times xSpacing is the x
        // where a curve starts.
        for (int i = 0; i < graphTrackView.keyframes.Length; i++)
        {
            if (graphTrackView.keyframes[i] is BotKeyframe key1)
            {
                float xPos = (graphTrackView.xSpacing * i);
                xPosForAllRenderers[rendererIndex].Add(xPos);

                BotKeyframe key2 = null;
                // The next non-empty slot is the curve's end keyframe.
                for (int j = i + 1; j < graphTrackView.keyframes.Length; j++)
                {
                    if (graphTrackView.keyframes[j] != null)
                    {
                        key2 = graphTrackView.keyframes[j] as BotKeyframe;
                        break;
                    }
                }

                // The last keyframe starts no curve, which ends the loop.
                if (key2 == null)
                {
                    break; //no more keyframes to draw
                }

                // Each curve is normalised on x, with 0 at key1 and 1 at key2, while y holds the
                // movement values.
                Point point0 = new Point(0, (key1 as MovementKeyframe).Movement);
                Point point3 = new Point(1, (key2 as MovementKeyframe).Movement);

                Vector2 framesInPlaytimeRange = new Vector2((float)key1.Frame / key1.animationTrack.parentClip.FPS,
                                                            (float)key2.Frame / key1.animationTrack.parentClip.FPS);

                // The out tangent's time becomes a fraction of the gap. Example: key1 at 1 s, key2
                // at 3 s and OutTangent.X 0.5 give 1.5 s, which becomes 0.25. Mathf.InverseLerp
                // clamps to 0 to 1, so a tangent reaching past key2 stops at it.
                var absoluteTangentTime1 = framesInPlaytimeRange.x + (key1 as MovementKeyframe).OutTangent.X;
                Point intermediatePoint1 = new Point(Mathf.InverseLerp(framesInPlaytimeRange.x, framesInPlaytimeRange.y, absoluteTangentTime1), 
                                                    (key1 as MovementKeyframe).OutTangent.Y);

                // The in tangent is measured back from key2, and subtracting 1 makes it relative
                // to the end point. Example: InTangent.X -0.5 on the same gap gives 2.5 s, which
                // is 0.75, which becomes -0.25.
                var absoluteTangentTime2 = framesInPlaytimeRange.y + (key2 as MovementKeyframe).InTangent.X;
                Point intermediatePoint2 = new Point(Mathf.InverseLerp(framesInPlaytimeRange.x, framesInPlaytimeRange.y, absoluteTangentTime2) - 1,
                                                    (key2 as MovementKeyframe).InTangent.Y);

                BezierCurve curve = new BezierCurve(point0, intermediatePoint1, point3, intermediatePoint2);
                curvesForAllRenderers[rendererIndex].Add(curve);

                curvesOnThisRenderer++;
                // A full renderer gets the end x of its last curve appended, so its x list has one
                // more entry than its curve list.
                if (curvesOnThisRenderer >= maxCurvesPerRenderer)
                {
                    float xRenderEnd = (graphTrackView.xSpacing * key2.Frame);
                    xPosForAllRenderers[rendererIndex].Add(xRenderEnd);

                    rendererIndex++;
                    curvesOnThisRenderer = 0;
                }
            }
        }

        //spawn render objects to meet required count
        if (instantiatedRenderers.Count < rendererCount)
        {
            // The pool grows to the needed count, and each new copy of the template is activated
            // and configured before use.
            for (int i = instantiatedRenderers.Count; i < rendererCount; i++)
            {
                var newLineView = Instantiate(lineTemplate, lineSpawnParent);
                newLineView.gameObject.SetActive(true);
                newLineView.Configure();
                instantiatedRenderers.Add(newLineView);
            }
        }
        else if (instantiatedRenderers.Count + 1 > rendererCount)
        {
            // Extras are collected first, so removing them from instantiatedRenderers does not
            // shift the indexes being read.
            List<TrackLineImageBuilder> renderersToDestroy = new List<TrackLineImageBuilder>();
            for (int i = rendererCount; i < instantiatedRenderers.Count; i++)
            {
                renderersToDestroy.Add(instantiatedRenderers[i]);
            }
            foreach (var renderer in renderersToDestroy)
            {
                Destroy(renderer.gameObject);
                instantiatedRenderers.Remove(renderer);
            }
        }

        // Colours are applied after the pool is resized, so new renderers get the track colour
        // too.
        UpdateColors();
        for (int i = 0; i < rendererCount; i++)
        {
            // Every renderer gets the same slope settings and y range but its own curve and x
            // lists.
            instantiatedRenderers[i].maxSlope = maxSlope;
            instantiatedRenderers[i].invalidIfSlopeGreater = invalidIfSlopeGreater;
            instantiatedRenderers[i].yMinMax = yMinMax;
            instantiatedRenderers[i].curves = curvesForAllRenderers[i];
            instantiatedRenderers[i].xPos = xPosForAllRenderers[i];
            instantiatedRenderers[i].SetDirty();

        }

    }

    public void UpdateIndex(int index)
    {
        //no Op
    }

    public void UpdateColors()
    {
        for (int i = 0; i < instantiatedRenderers.Count; i++)
        {
            // Each renderer takes the primary colour that colors gives for the current track.
            instantiatedRenderers[i].color = colors.GetTrackColorsForTrack(graphTrackView.track).primary;
        }
    }

    /// <summary>
    /// Destroys every pooled renderer object; the list itself is left as it is.
    /// </summary>
    public void Dispose()
    {
        for (int i = 0; i < instantiatedRenderers.Count; i++)
        {
            Destroy(instantiatedRenderers[i].gameObject);
        }
    }
}
