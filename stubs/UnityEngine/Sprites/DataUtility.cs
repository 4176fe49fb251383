// Stand-in for the game engine's Sprites.DataUtility: where a sprite lies in its texture.
namespace UnityEngine.Sprites
{
    public sealed class DataUtility
    {
        /// <summary>
        /// The sprite's rectangle in its texture as UVs: (left, bottom, right, top), each 0..1.
        /// </summary>
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null)
            {
                return Vector4.zero;
            }
            Rect rect = sprite.textureRect;
            float width = sprite.texture.width;
            float height = sprite.texture.height;
            return new Vector4(rect.xMin / width, rect.yMin / height, rect.xMax / width, rect.yMax / height);
        }
    }
}
