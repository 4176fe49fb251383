// Stand-in for the burningmime.curves library's CubicBezier: a cubic Bézier given by its four
// points, the control points absolute.
using UnityEngine;

namespace burningmime.curves
{
    public struct CubicBezier
    {
        public readonly Vector2 p0;
        public readonly Vector2 p1;
        public readonly Vector2 p2;
        public readonly Vector2 p3;

        public CubicBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }

        public Vector2 Sample(float t)
        {
            float u = 1 - t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }

        /// <summary>
        /// The first derivative at t.
        /// </summary>
        public Vector2 Derivative(float t)
        {
            float u = 1 - t;
            return 3 * u * u * (p1 - p0) + 6 * u * t * (p2 - p1) + 3 * t * t * (p3 - p2);
        }

        public Vector2 SecondDerivative(float t)
        {
            return 6 * (1 - t) * (p2 - 2 * p1 + p0) + 6 * t * (p3 - 2 * p2 + p1);
        }
    }
}
