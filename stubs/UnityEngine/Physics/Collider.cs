// Stand-in for the Unity engine: Collider and the box, sphere and capsule colliders, shapes in the transform's local space. Nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Here, bounds is the shape's box even when the collider is disabled or its object is
    /// inactive, unlike Unity, which then gives an empty box.
    /// </summary>
    public abstract class Collider : Component
    {
        static int serial;
        internal readonly int physicsId = ++serial;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        // World AABB of the shape, whether or not the collider is enabled.
        public Bounds bounds => WorldShape().Aabb();

        internal bool InScene { get { bool alive = this; return alive && enabled && gameObject.activeInHierarchy; } }
        internal PhysicsShape WorldShape() => ShapeAt(transform.position, transform.rotation);
        // The shape if this collider's transform had the given world pose (its lossyScale is kept).
        internal abstract PhysicsShape ShapeAt(Vector3 position, Quaternion rotation);

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation)
        {
            Vector3 s = transform.lossyScale, e = Vector3.Scale(size, s) * .5f;
            return PhysicsShape.Box(position + rotation * Vector3.Scale(center, s), rotation, new Vector3(Math.Abs(e.x), Math.Abs(e.y), Math.Abs(e.z)));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = .5f;

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation)
        {
            Vector3 s = transform.lossyScale, c = position + rotation * Vector3.Scale(center, s);
            return PhysicsShape.Round(c, c, Math.Abs(radius) * MaxAbs(s.x, MaxAbs(s.y, s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = .5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1; // 0 = X, 1 = Y, 2 = Z

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation)
        {
            Vector3 s = transform.lossyScale, c = position + rotation * Vector3.Scale(center, s);
            int d = Mathf.Clamp(direction, 0, 2);
            float along = Math.Abs(d == 0 ? s.x : d == 1 ? s.y : s.z);
            float across = d == 0 ? MaxAbs(s.y, s.z) : d == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y);
            float r = Math.Abs(radius) * across, half = Math.Max(0, Math.Abs(height) * along * .5f - r);
            Vector3 axis = rotation * (d == 0 ? new Vector3(1, 0, 0) : d == 1 ? new Vector3(0, 1, 0) : new Vector3(0, 0, 1));
            return PhysicsShape.Round(c - axis * half, c + axis * half, r);
        }
    }
}
