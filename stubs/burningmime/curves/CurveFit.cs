// Stand-in for the burningmime.curves library's CurveFit: fits cubic Béziers to a run of points
// (the digitized-curve fit: chord-length parameters, least-squares handle lengths along the end
// tangents, Newton-Raphson reparameterization, and a split at the worst point while the error is
// above the limit).
using System.Collections.Generic;
using UnityEngine;

namespace burningmime.curves
{
    public sealed class CurveFit
    {
        private const int MaxIterations = 4;

        private readonly List<Vector2> points;
        private readonly float squaredError;
        private readonly List<CubicBezier> result = new List<CubicBezier>();

        private CurveFit(List<Vector2> points, float maxError)
        {
            this.points = points;
            squaredError = maxError * maxError;
        }

        /// <summary>
        /// Curves in order from the first point to the last; no point is further than maxError from
        /// them. Fewer than two points give no curve.
        /// </summary>
        public static CubicBezier[] Fit(List<Vector2> points, float maxError)
        {
            CurveFit fit = new CurveFit(points, maxError);
            int last = points.Count - 1;
            if (last > 0)
            {
                // End tangents here come from the single neighbouring point, and split tangents
                // from the two points beside the split; burningmime.curves averages over several
                // nearby points, so its curves can leave their ends at other angles.
                fit.FitRange(0, last, Normalize(points[1] - points[0]), Normalize(points[last - 1] - points[last]));
            }
            return fit.result.ToArray();
        }

        private void FitRange(int first, int last, Vector2 leftTangent, Vector2 rightTangent)
        {
            if (last - first == 1)
            {
                result.Add(Straight(first, last, leftTangent, rightTangent));
                return;
            }

            float[] u = ChordLengths(first, last);
            CubicBezier curve = Generate(first, last, u, leftTangent, rightTangent);
            float error = MaxError(first, last, curve, u, out int split);
            for (int i = 0; error > squaredError && error < 4 * squaredError && i < MaxIterations; i++)
            {
                u = Reparameterize(first, last, curve, u);
                curve = Generate(first, last, u, leftTangent, rightTangent);
                error = MaxError(first, last, curve, u, out split);
            }
            if (error <= squaredError)
            {
                result.Add(curve);
                return;
            }

            Vector2 center = Normalize(points[split - 1] - points[split + 1]);
            FitRange(first, split, leftTangent, center);
            FitRange(split, last, -center, rightTangent);
        }

        private CubicBezier Straight(int first, int last, Vector2 leftTangent, Vector2 rightTangent)
        {
            float third = Vector2.Distance(points[first], points[last]) / 3;
            return new CubicBezier(points[first], points[first] + leftTangent * third, points[last] + rightTangent * third, points[last]);
        }

        private float[] ChordLengths(int first, int last)
        {
            float[] u = new float[last - first + 1];
            for (int i = 1; i < u.Length; i++)
            {
                u[i] = u[i - 1] + Vector2.Distance(points[first + i], points[first + i - 1]);
            }
            for (int i = 1; i < u.Length; i++)
            {
                u[i] /= u[u.Length - 1];
            }
            return u;
        }

        /// <summary>
        /// The handle lengths along the two tangents that fit the points best in least squares; a
        /// degenerate solution falls back to a third of the chord.
        /// </summary>
        private CubicBezier Generate(int first, int last, float[] u, Vector2 leftTangent, Vector2 rightTangent)
        {
            Vector2 start = points[first];
            Vector2 end = points[last];
            float c00 = 0, c01 = 0, c11 = 0, x0 = 0, x1 = 0;
            for (int i = 0; i < u.Length; i++)
            {
                float t = u[i];
                float s = 1 - t;
                Vector2 a0 = leftTangent * (3 * s * s * t);
                Vector2 a1 = rightTangent * (3 * s * t * t);
                Vector2 rest = points[first + i] - (start * (s * s * s + 3 * s * s * t) + end * (3 * s * t * t + t * t * t));
                c00 += Dot(a0, a0);
                c01 += Dot(a0, a1);
                c11 += Dot(a1, a1);
                x0 += Dot(a0, rest);
                x1 += Dot(a1, rest);
            }
            float determinant = c00 * c11 - c01 * c01;
            float alphaLeft = determinant == 0 ? 0 : (x0 * c11 - x1 * c01) / determinant;
            float alphaRight = determinant == 0 ? 0 : (c00 * x1 - c01 * x0) / determinant;
            float epsilon = 1e-6f * Vector2.Distance(start, end);
            if (alphaLeft < epsilon || alphaRight < epsilon)
            {
                return Straight(first, last, leftTangent, rightTangent);
            }
            return new CubicBezier(start, start + leftTangent * alphaLeft, end + rightTangent * alphaRight, end);
        }

        private float[] Reparameterize(int first, int last, CubicBezier curve, float[] u)
        {
            float[] result = new float[u.Length];
            for (int i = 0; i < u.Length; i++)
            {
                Vector2 offset = curve.Sample(u[i]) - points[first + i];
                Vector2 derivative = curve.Derivative(u[i]);
                float denominator = Dot(derivative, derivative) + Dot(offset, curve.SecondDerivative(u[i]));
                result[i] = denominator == 0 ? u[i] : u[i] - Dot(offset, derivative) / denominator;
            }
            return result;
        }

        /// <summary>
        /// The largest squared distance of an inner point from the curve, and where it is.
        /// </summary>
        private float MaxError(int first, int last, CubicBezier curve, float[] u, out int split)
        {
            split = (first + last) / 2;
            float max = 0;
            for (int i = first + 1; i < last; i++)
            {
                Vector2 offset = curve.Sample(u[i - first]) - points[i];
                float distance = Dot(offset, offset);
                if (distance >= max)
                {
                    max = distance;
                    split = i;
                }
            }
            return max;
        }

        private static float Dot(Vector2 a, Vector2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        private static Vector2 Normalize(Vector2 v)
        {
            return v / v.magnitude;
        }
    }
}
