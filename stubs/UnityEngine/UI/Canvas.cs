// Stand-in for the Unity engine: Canvas (whose per-frame update rebuilds the meshes of dirty graphics),
// CanvasGroup, CanvasRenderer, RectTransformUtility and the text enums. Nothing is drawn.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter }
    public enum HorizontalWrapMode { Wrap }
    public enum VerticalWrapMode { Truncate }

    public sealed class Canvas : Behaviour
    {
        /// <summary>The stand-in's canvases are screen-space overlays.</summary>
        public RenderMode renderMode { set { } }
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas => rootCanvas == this;
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    foreach (Canvas c in t.GetComponents<Canvas>()) if (c.enabled) { top = c; break; }
                return top;
            }
        }

        // The core calls this every frame after LateUpdate: each active, enabled graphic whose mesh is
        // dirty (or whose rect changed size) runs OnPopulateMesh and its mesh effects again.
        public static void ForceUpdateCanvases()
        {
            foreach (Graphic graphic in Engine.Live<Graphic>())
                if (graphic.isActiveAndEnabled)
                    try { graphic.Rebuild(); } catch (Exception error) { Debug.LogException(error); }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetAlpha(float alpha) => color.a = alpha;
        // This renderer's alpha times the alpha of the enabled CanvasGroups above it.
        public float GetInheritedAlpha()
        {
            float alpha = color.a;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled) alpha *= group.alpha;
            return alpha;
        }
    }

    public static class RectTransformUtility
    {
        // A screen-space overlay's world space is screen pixels: a screen point is seen along +z.
        // The stand-in has no other canvases.
        internal static Ray OverlayRay(Vector2 screenPoint) => new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = OverlayRay(screenPoint);
            if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out float distance)) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
            return true;
        }
    }
}
