// Stand-in for the Unity engine: DataUtility (a sprite's UVs in its texture) and the UI Toolkit StyleSheet
// asset type. Nothing is drawn.

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        // x, y = the sprite's minimum corner and z, w = its maximum corner, as fractions of the texture:
        // the stand-in's sprites have no texture of their own, so the whole of it.
        public static Vector4 GetOuterUV(Sprite sprite) => new Vector4(0f, 0f, 1f, 1f);
    }
}

namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject { }
}
