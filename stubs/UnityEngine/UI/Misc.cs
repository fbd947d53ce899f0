// Stand-in for the Unity engine: DataUtility (a sprite's UVs in its texture) and the UI Toolkit StyleSheet
// asset type. Nothing is drawn.
using System;

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        // x, y = the sprite's minimum corner and z, w = its maximum corner, as fractions of the texture.
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null) throw new ArgumentNullException(nameof(sprite));
            Texture texture = sprite.texture;
            if (texture == null || texture.width <= 0 || texture.height <= 0) return new Vector4(0f, 0f, 1f, 1f);
            Rect r = sprite.textureRect;
            return new Vector4(r.xMin / texture.width, r.yMin / texture.height, r.xMax / texture.width, r.yMax / texture.height);
        }
    }
}

namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject { }
}
