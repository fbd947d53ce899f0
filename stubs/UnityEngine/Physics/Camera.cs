// Stand-in for the Unity engine: Camera, its projection between the screen and the world (full-screen viewport). Nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public bool orthographic => false;
        public float orthographicSize { get; set; } = 5;
        public float nearClipPlane { get; set; } = .3f;
        public Color backgroundColor { set { } }
        public float aspect => Screen.width / (float)Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.tag == "MainCamera");

        // Half extents of the view at depth 1 (the stand-in projects in perspective only).
        float HalfHeight => (float)Math.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
        float NdcX(float x) => 2f * x / Math.Max(1, pixelWidth) - 1f;
        float NdcY(float y) => 2f * y / Math.Max(1, pixelHeight) - 1f;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform; Quaternion q = t.rotation;
            float h = HalfHeight, w = h * aspect, x = NdcX(pos.x) * w, y = NdcY(pos.y) * h, n = nearClipPlane;
            Vector3 local = new Vector3(x, y, 1);
            return new Ray(t.position + q * (local * n), q * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            float h = HalfHeight, w = h * aspect, z = l.z;
            float depth = Math.Abs(z) < 1e-7f ? (z < 0 ? -1e-7f : 1e-7f) : z, px = l.x / (w * depth), py = l.y / (h * depth);
            return new Vector3((px + 1f) * .5f * pixelWidth, (py + 1f) * .5f * pixelHeight, z);
        }
    }
}
