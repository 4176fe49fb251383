/*
 * Checks that splitting a Bezier curve at time 1.5 gives two halves that each evaluate like the
 * whole curve on their own side and share the split point, and that a split at time 0 gives no
 * left half.
 */
using BotTangoSerial;
using Xunit;

namespace Studio.Tests.Serial
{
    [Collection("Serial")]
    public class BezierCurveTests
    {
        [Fact]
        public void BisectedHalvesFollowTheWholeCurveAndMeetAtTheSplitTime()
        {
            // The curve runs from time 0 to 2 with mirrored level handles, so at time 1 it is
            // halfway up, at 0.5.
            var curve = new BezierCurve(new Point(0, 0), new Point(0.5f, 0), new Point(2, 1), new Point(-0.5f, 0));
            Assert.Equal(0.5f, curve.Evaluate(1, 0.0001f), 3);

            curve.Bisect(1.5f, out BezierCurve left, out BezierCurve right, 0.0001f);
            Assert.Equal(curve.Evaluate(0.7f, 0.0001f), left.Evaluate(0.7f, 0.0001f), 3);
            Assert.Equal(curve.Evaluate(1.8f, 0.0001f), right.Evaluate(1.8f, 0.0001f), 3);
            Assert.Equal((1.5f, 1.5f), (left.End.X, right.Start.X));
            Assert.Equal(left.End.Y, right.Start.Y);

            curve.Bisect(0, out left, out right, 0.0001f);
            Assert.Null(left);
            Assert.Equal(2, right.End.X);
        }
    }
}
