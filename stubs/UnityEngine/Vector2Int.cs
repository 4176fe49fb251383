// Stand-in for the game engine's Vector2Int: a pair of whole numbers, such as a size in pixels.
namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);

        public override string ToString() => $"({x}, {y})";
    }
}
