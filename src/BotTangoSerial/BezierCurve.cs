using System;

namespace BotTangoSerial
{
    /// <summary>
    /// A cubic Bézier movement curve: X is time (seconds, or milliseconds once cloned for the
    /// device), Y is movement in 0..1. StartControl is an offset from Start and EndControl an offset
    /// from End.
    /// </summary>
    public class BezierCurve : ISerialCurve
    {
        public BezierCurve(Point start, Point startControl, Point end, Point endControl)
        {
            Start = start;
            StartControl = startControl;
            End = end;
            EndControl = endControl;
        }

        /// <summary>
        /// Copies the points too, so changing one curve's points leaves the other alone.
        /// </summary>
        public BezierCurve(BezierCurve other) : this(
            new Point(other.Start.X, other.Start.Y),
            new Point(other.StartControl.X, other.StartControl.Y),
            new Point(other.End.X, other.End.Y),
            new Point(other.EndControl.X, other.EndControl.Y))
        {
        }

        public Point Start { get; set; }
        public Point StartControl { get; set; }
        public Point End { get; set; }
        public Point EndControl { get; set; }

        public virtual float StartTime { get { return Start.X; } }
        public virtual float EndTime { get { return End.X; } }

        /// <summary>
        /// The movement at time t, from the curve parameter whose time is within tolerance of t.
        /// </summary>
        public float Evaluate(float t, float tolerance)
        {
            return Cubic(Start.Y, Start.Y + StartControl.Y, End.Y + EndControl.Y, End.Y, ParameterAt(t, tolerance));
        }

        /// <summary>
        /// Splits the curve at time t into the part before and the part after. A t at or before the
        /// start gives no left part, at or after the end no right part; the other side is then a
        /// copy of the whole curve.
        /// </summary>
        public void Bisect(float t, out BezierCurve left, out BezierCurve right, float tolerance)
        {
            if (t <= Start.X)
            {
                left = null;
                right = new BezierCurve(this);
                return;
            }
            if (t >= End.X)
            {
                left = new BezierCurve(this);
                right = null;
                return;
            }

            // de Casteljau on the absolute control points.
            float u = ParameterAt(t, tolerance);
            Point p1 = new Point(Start.X + StartControl.X, Start.Y + StartControl.Y);
            Point p2 = new Point(End.X + EndControl.X, End.Y + EndControl.Y);
            Point p01 = Lerp(Start, p1, u);
            Point p12 = Lerp(p1, p2, u);
            Point p23 = Lerp(p2, End, u);
            Point p012 = Lerp(p01, p12, u);
            Point p123 = Lerp(p12, p23, u);
            Point split = Lerp(p012, p123, u);

            left = new BezierCurve(new Point(Start.X, Start.Y), Offset(p01, Start), new Point(t, split.Y), Offset(p012, split));
            right = new BezierCurve(new Point(t, split.Y), Offset(p123, split), new Point(End.X, End.Y), Offset(p23, End));
        }

        /// <summary>
        /// Times become milliseconds, and Start and End move by now; control offsets only scale.
        /// </summary>
        public ISerialCurve CloneWithMSRelativeToStartTime(long now)
        {
            return new BezierCurve(
                new Point(Start.X * 1000 + now, Start.Y),
                new Point(StartControl.X * 1000, StartControl.Y),
                new Point(End.X * 1000 + now, End.Y),
                new Point(EndControl.X * 1000, EndControl.Y));
        }

        /// <summary>
        /// A curve with no duration may go out as an instant move to its end movement.
        /// </summary>
        public Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync, bool allowInstant)
        {
            if (allowInstant && End.X <= Start.X)
            {
                return new Command.SetInstantBezierCurve(serialController, identifier, End.Y, serialController.SignalPrecision);
            }
            return new Command.SetBezierCurve(serialController, identifier, offsetFromLastSync, this, serialController.SignalPrecision);
        }

        /// <summary>
        /// Halves the parameter range until the curve's time is within tolerance of t (the time
        /// rises along the curve); 32 halvings exhaust a float.
        /// </summary>
        private float ParameterAt(float t, float tolerance)
        {
            float low = 0, high = 1, u = 0;
            for (int i = 0; i < 32; i++)
            {
                u = (low + high) / 2;
                float x = Cubic(Start.X, Start.X + StartControl.X, End.X + EndControl.X, End.X, u);
                if (Math.Abs(x - t) <= tolerance)
                {
                    break;
                }
                if (x < t)
                {
                    low = u;
                }
                else
                {
                    high = u;
                }
            }
            return u;
        }

        private static float Cubic(float p0, float p1, float p2, float p3, float u)
        {
            float v = 1 - u;
            return v * v * v * p0 + 3 * v * v * u * p1 + 3 * v * u * u * p2 + u * u * u * p3;
        }

        private static Point Lerp(Point a, Point b, float u)
        {
            return new Point(a.X + (b.X - a.X) * u, a.Y + (b.Y - a.Y) * u);
        }

        private static Point Offset(Point point, Point from)
        {
            return new Point(point.X - from.X, point.Y - from.Y);
        }
    }
}
