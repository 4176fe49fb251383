using System.Collections.Generic;
using BotTangoSerial;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Draws a track's curves as lines, each curve between its x position and the next, its
    /// movement placed between yMinMax; a segment steeper than maxSlope (faster than the part can
    /// move) is drawn in the invalid colour when invalidIfSlopeGreater.
    /// </summary>
    public class TrackLineImageBuilder : OptimizedLineListRenderer
    {
        [SerializeField] private Color invalidColor = new Color(1f, 0f, 0f);

        [HideInInspector] public float maxSlope;
        [HideInInspector] public bool invalidIfSlopeGreater;
        [HideInInspector] public Vector2 yMinMax;
        [HideInInspector] public List<BezierCurve> curves = new List<BezierCurve>();
        [HideInInspector] public List<float> xPos = new List<float>();

        // 98 segments of 4 vertices make the 392 vertices a curve is counted at.
        private const int SEGMENTS_PER_CURVE = 98;
        private List<bool> segmentInvalid = new List<bool>();

        /// <summary>
        /// Turns the curves into line segments and has the mesh rebuilt.
        /// </summary>
        public new void SetDirty()
        {
            List<Vector2> points = new List<Vector2>();
            segmentInvalid.Clear();
            for (int i = 0; i < curves.Count; i++)
            {
                Vector2 previous = PointOnCurve(i, 0f);
                for (int s = 1; s <= SEGMENTS_PER_CURVE; s++)
                {
                    Vector2 next = PointOnCurve(i, (float)s / SEGMENTS_PER_CURVE);
                    points.Add(previous);
                    points.Add(next);
                    segmentInvalid.Add(invalidIfSlopeGreater && Mathf.Abs((next.y - previous.y) / (next.x - previous.x)) > maxSlope);
                    previous = next;
                }
            }
            SetData(points);
        }

        private Vector2 PointOnCurve(int index, float t)
        {
            return new Vector2(Mathf.Lerp(xPos[index], xPos[index + 1], t),
                               Mathf.LerpUnclamped(yMinMax.x, yMinMax.y, curves[index].Evaluate(t, 0.0001f)));
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            UIVertex vertex = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                if (segmentInvalid[i / 4])
                {
                    vh.PopulateUIVertex(ref vertex, i);
                    vertex.color = invalidColor;
                    vh.SetUIVertex(vertex, i);
                }
            }
        }
    }
}
