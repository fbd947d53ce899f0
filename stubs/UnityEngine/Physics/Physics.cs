// Stand-in for the Unity engine: Physics (ray casts, the fixed-step rigid body simulation and collision-enter detection), RaycastHit, Collision, ContactPoint. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Ignore (value 1), which leaves triggers out whatever queriesHitTriggers says;
    /// this stub has no such member.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        public float distance { get; set; }
        public Collider collider => hitCollider;
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Collider self) { this.point = point; thisCollider = self; }
        public Vector3 point { get; }
        public Collider thisCollider { get; }
    }

    public class Collision
    {
        readonly ContactPoint[] contactPoints;
        internal Collision(Collider other, Rigidbody otherBody, Vector3 relative, params ContactPoint[] points)
        { collider = other; rigidbody = otherBody; relativeVelocity = relative; contactPoints = points; }
        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Vector3 relativeVelocity { get; }
        /// <summary>
        /// Each Collision this stub builds holds exactly one contact point; Unity's can hold
        /// several.
        /// </summary>
        public int contactCount => contactPoints.Length;
        public ContactPoint GetContact(int index) => contactPoints[index];
    }

    public static class Physics
    {
        public static bool queriesHitTriggers { get; set; } = true;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        /// <summary>
        /// This stub never reads layerMask, so colliders on any layer can be hit, unlike Unity,
        /// which tests only colliders whose layer is in the mask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; bool found = false;
            foreach (var c in Queryable(queryTriggerInteraction))
                if (Cast(c, ray.origin, ray.direction, maxDistance, out RaycastHit hit) && (!found || hit.distance < hitInfo.distance)) { hitInfo = hit; found = true; }
            return found;
        }

        /// <summary>
        /// As in Raycast, layerMask is ignored here, unlike Unity.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -5,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Queryable(queryTriggerInteraction))
                if (Cast(c, ray.origin, ray.direction, maxDistance, out RaycastHit hit)) hits.Add(hit);
            return hits.ToArray();
        }

        static List<Collider> Queryable(QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var list = new List<Collider>();
            foreach (var c in Engine.Live<Collider>()) if (c.InScene && (triggers || !c.isTrigger)) list.Add(c);
            return list;
        }

        internal static bool Cast(Collider c, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (direction.sqrMagnitude < 1e-20f || maxDistance < 0 || float.IsNaN(maxDistance)) return false;
            Vector3 d = direction / direction.magnitude;
            if (!c.WorldShape().Raycast(origin, d, maxDistance, out float t)) return false;
            hit = new RaycastHit { hitCollider = c, distance = t };
            return true;
        }

        // ---- Simulation ----

        static HashSet<long> touching = new HashSet<long>();
        static long Key(Collider a, Collider b) => a.physicsId < b.physicsId ? ((long)a.physicsId << 32) | (uint)b.physicsId : ((long)b.physicsId << 32) | (uint)a.physicsId;

        sealed class Entry
        {
            public Collider collider; public Rigidbody body; public bool moving;
            public PhysicsShape now, before; public Bounds swept;
            public Vector3 fromPos, toPos, relPos; public Quaternion fromRot, toRot, relRot;
            public float travel;
            public PhysicsShape At(float s)
            {
                if (!moving || s >= 1) return now;
                if (s <= 0) return before;
                Vector3 p = Vector3.LerpUnclamped(fromPos, toPos, s); Quaternion q = Quaternion.Slerp(fromRot, toRot, s);
                return collider.ShapeAt(p + q * relPos, q * relRot);
            }
        }

        /// <summary>
        /// Here bodies are only moved and told of new contacts: overlaps are never resolved, so
        /// bodies pass through one another, and no trigger, stay or exit messages are sent, unlike
        /// Unity, which separates colliding bodies and sends those messages too.
        /// </summary>
        public static void Simulate(float step)
        {
            var bodies = new List<Rigidbody>();
            foreach (var rb in Engine.Live<Rigidbody>()) if (rb && rb.gameObject.activeInHierarchy) bodies.Add(rb);
            var previous = new Dictionary<Rigidbody, (Vector3, Quaternion)>();
            foreach (var rb in bodies)
            {
                rb.ApplyPendingMoves();
                if (rb.isKinematic) { rb.ClearForces(); continue; }
                previous[rb] = (rb.transform.position, rb.transform.rotation);
                rb.Integrate(step, gravity);
            }

            // Colliders in the scene, with the motion of this step for those on dynamic bodies.
            var entries = new List<Entry>();
            foreach (var c in Engine.Live<Collider>())
            {
                if (!c.InScene || c.isTrigger) continue;
                var e = new Entry { collider = c, body = c.attachedRigidbody, now = c.WorldShape() };
                e.before = e.now; e.swept = e.now.Aabb();
                if (e.body && previous.TryGetValue(e.body, out var from))
                {
                    e.moving = true; e.fromPos = from.Item1; e.fromRot = from.Item2;
                    e.toPos = e.body.transform.position; e.toRot = e.body.transform.rotation;
                    Quaternion inv = Quaternion.Inverse(e.toRot);
                    e.relPos = inv * (c.transform.position - e.toPos); e.relRot = inv * c.transform.rotation;
                    e.before = c.ShapeAt(e.fromPos + e.fromRot * e.relPos, e.fromRot * e.relRot);
                    Bounds b = e.before.Aabb(); e.swept.Encapsulate(b.min); e.swept.Encapsulate(b.max);
                    float dot = Math.Min(1f, Math.Abs(e.fromRot.x * e.toRot.x + e.fromRot.y * e.toRot.y + e.fromRot.z * e.toRot.z + e.fromRot.w * e.toRot.w));
                    float angle = 2f * (float)Math.Acos(dot);
                    e.travel = (e.now.c - e.before.c).magnitude + angle * ((e.now.c - e.toPos).magnitude + e.now.Reach);
                }
                entries.Add(e);
            }

            var now = new HashSet<long>();
            var tested = new HashSet<long>();
            var events = new List<(Entry self, Entry other, PhysicsShape selfShape, PhysicsShape otherShape)>();
            foreach (var e in entries)
            {
                if (!e.moving) continue;
                foreach (var o in entries)
                {
                    if (o == e || o.body == e.body) continue;
                    long key = Key(e.collider, o.collider);
                    if (!tested.Add(key) || !e.swept.Intersects(o.swept)) continue;
                    // Swept in sub-steps fine enough that neither shape can skip over the other.
                    float thickness = Math.Max(1e-3f, e.now.Thickness + o.now.Thickness);
                    int steps = Math.Clamp((int)Math.Ceiling((e.travel + o.travel) / (.5f * thickness)), 1, 64);
                    for (int k = 1; k <= steps; k++)
                    {
                        float s = k / (float)steps;
                        PhysicsShape a = e.At(s), b = o.At(s);
                        if (!PhysicsShape.Overlap(a, b)) continue;
                        now.Add(key);
                        if (!touching.Contains(key)) events.Add((e, o, a, b));
                        break;
                    }
                }
            }
            touching = now;

            // Each side hears of it on its body's object and, for a child collider, on the collider's own object.
            var deliveries = new List<(GameObject target, Collision collision)>();
            void Deliver(Collider c, Rigidbody body, Collision collision)
            {
                GameObject main = body ? body.gameObject : c.gameObject;
                deliveries.Add((main, collision));
                if (c.gameObject != main) deliveries.Add((c.gameObject, collision));
            }
            foreach (var (self, other, a, b) in events)
            {
                Vector3 point = PhysicsShape.Contact(a, b);
                Rigidbody body = self.body, otherBody = other.body;
                Vector3 mine = body.GetPointVelocity(point), theirs = otherBody ? otherBody.GetPointVelocity(point) : Vector3.zero;
                Deliver(self.collider, body, new Collision(other.collider, otherBody, theirs - mine, new ContactPoint(point, self.collider)));
                Deliver(other.collider, otherBody, new Collision(self.collider, body, mine - theirs, new ContactPoint(point, other.collider)));
            }
            foreach (var (target, collision) in deliveries)
            {
                if (!target || !target.activeInHierarchy) continue;
                foreach (var behaviour in target.GetComponents<MonoBehaviour>()) if (behaviour) behaviour.SendCollisionEnter(collision);
            }
        }
    }
}
