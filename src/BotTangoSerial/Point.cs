namespace BotTangoSerial
{
    /// <summary>
    /// A point of a curve: X is time, Y is movement.
    /// </summary>
    public class Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }
}
