// Stand-in for the Unity engine: a collider's shape in world space (oriented box, or a segment swept by a radius for spheres and capsules) and its geometry: ray casts, closest points, overlap tests, contact points. Nothing is drawn.
using System;

namespace UnityEngine
{
    internal struct PhysicsShape
    {
        public bool box;
        public Vector3 c, ax, ay, az, he; // box: centre, unit axes, half extents
        public Vector3 a, b; public float r; // sphere (a == b) or capsule: segment and radius

        public static PhysicsShape Box(Vector3 centre, Quaternion q, Vector3 halfExtents) => new PhysicsShape
        { box = true, c = centre, ax = q * new Vector3(1, 0, 0), ay = q * new Vector3(0, 1, 0), az = q * new Vector3(0, 0, 1), he = halfExtents };
        public static PhysicsShape Round(Vector3 a, Vector3 b, float r) => new PhysicsShape { c = (a + b) * .5f, a = a, b = b, r = r };

        Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;
        float Half(int i) => i == 0 ? he.x : i == 1 ? he.y : he.z;
        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        // Size of the thinnest part, used to decide how finely a moving shape is swept.
        public float Thickness => box ? 2 * Math.Min(he.x, Math.Min(he.y, he.z)) : 2 * r;
        public float Reach => box ? he.magnitude : (b - a).magnitude * .5f + r;

        public Bounds Aabb()
        {
            if (box) { Vector3 e = Abs(ax) * he.x + Abs(ay) * he.y + Abs(az) * he.z; return new Bounds(c, e * 2); }
            Vector3 min = Vector3.Min(a, b) - new Vector3(r, r, r), max = Vector3.Max(a, b) + new Vector3(r, r, r);
            return new Bounds((min + max) * .5f, max - min);
        }

        // The same shape expressed in a frame with origin o whose inverse rotation is qi.
        public PhysicsShape InFrame(Vector3 o, Quaternion qi)
        {
            var s = this; s.c = qi * (c - o);
            if (box) { s.ax = qi * ax; s.ay = qi * ay; s.az = qi * az; } else { s.a = qi * (a - o); s.b = qi * (b - o); }
            return s;
        }

        public static Vector3 SegmentClosest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a; float l2 = Vector3.Dot(ab, ab);
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Closest point of the solid shape to p (p itself when inside).
        public Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                Vector3 d = p - c;
                return c + ax * Mathf.Clamp(Vector3.Dot(d, ax), -he.x, he.x) + ay * Mathf.Clamp(Vector3.Dot(d, ay), -he.y, he.y)
                    + az * Mathf.Clamp(Vector3.Dot(d, az), -he.z, he.z);
            }
            Vector3 s = SegmentClosest(a, b, p), v = p - s; float m = v.magnitude;
            return m <= r ? p : s + v * (r / m);
        }
        float Distance2(Vector3 p) => (p - Closest(p)).sqrMagnitude;

        // Ray from outside the shape (origin o, unit direction d): entry distance.
        public bool Raycast(Vector3 o, Vector3 d, float max, out float t)
        {
            t = 0;
            if (box)
            {
                Vector3 rel = o - c; float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1;
                bool inside = true;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 u = Axis(i); float h = Half(i), ol = Vector3.Dot(rel, u), dl = Vector3.Dot(d, u);
                    if (Math.Abs(ol) > h) inside = false;
                    if (Math.Abs(dl) < 1e-9f) { if (Math.Abs(ol) > h) return false; continue; }
                    float t1 = (-h - ol) / dl, t2 = (h - ol) / dl;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax || tmax < 0) return false;
                }
                if (inside || axis < 0 || tmin < 0 || tmin > max) return false;
                t = tmin; return true;
            }
            if (Distance2(o) <= 0) return false; // origin inside: Unity reports no hit
            float best = float.PositiveInfinity;
            SphereCast(o, d, a, r, ref best);
            Vector3 ab = b - a; float len = ab.magnitude;
            if (len > 1e-6f)
            {
                SphereCast(o, d, b, r, ref best);
                Vector3 u = ab / len, oa = o - a, dp = d - u * Vector3.Dot(d, u), op = oa - u * Vector3.Dot(oa, u);
                float A = Vector3.Dot(dp, dp), B = Vector3.Dot(op, dp), C = Vector3.Dot(op, op) - r * r;
                if (A > 1e-12f)
                {
                    float disc = B * B - A * C;
                    if (disc >= 0)
                    {
                        float tc = (-B - (float)Math.Sqrt(disc)) / A, y = Vector3.Dot(oa + d * tc, u);
                        if (tc >= 0 && y >= 0 && y <= len && tc < best) best = tc;
                    }
                }
            }
            if (float.IsPositiveInfinity(best) || best > max) return false;
            t = best;
            return true;
        }
        static void SphereCast(Vector3 o, Vector3 d, Vector3 centre, float radius, ref float best)
        {
            Vector3 m = o - centre; float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0 || b > 0) return;
            float disc = b * b - c; if (disc < 0) return;
            float t = -b - (float)Math.Sqrt(disc);
            if (t >= 0 && t < best) best = t;
        }

        public static bool Overlap(in PhysicsShape s, in PhysicsShape o)
        {
            if (!s.box && !o.box) { float rr = s.r + o.r; return SegmentSegmentDistance2(s.a, s.b, o.a, o.b) <= rr * rr; }
            if (s.box && o.box) return BoxBox(s, o);
            return s.box ? SegmentBox(o.a, o.b, o.r, s) : SegmentBox(s.a, s.b, s.r, o);
        }

        // The distance from a box to the points of a segment is convex along it: ternary search.
        static bool SegmentBox(Vector3 a, Vector3 b, float r, in PhysicsShape box)
        {
            float r2 = r * r;
            if (box.Distance2(a) <= r2 || box.Distance2(b) <= r2) return true;
            if ((b - a).sqrMagnitude < 1e-12f) return false;
            float lo = 0, hi = 1;
            for (int i = 0; i < 48 && hi - lo > 1e-7f; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                float f1 = box.Distance2(Vector3.LerpUnclamped(a, b, m1)), f2 = box.Distance2(Vector3.LerpUnclamped(a, b, m2));
                if (f1 <= r2 || f2 <= r2) return true;
                if (f1 < f2) hi = m2; else lo = m1;
            }
            return box.Distance2(Vector3.LerpUnclamped(a, b, (lo + hi) * .5f)) <= r2;
        }

        static bool BoxBox(in PhysicsShape p, in PhysicsShape q)
        {
            Vector3 t = q.c - p.c;
            for (int i = 0; i < 3; i++) if (Separated(p, q, t, p.Axis(i)) || Separated(p, q, t, q.Axis(i))) return false;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    Vector3 l = Vector3.Cross(p.Axis(i), q.Axis(j));
                    if (l.sqrMagnitude > 1e-10f && Separated(p, q, t, l)) return false;
                }
            return true;
        }
        static bool Separated(in PhysicsShape p, in PhysicsShape q, Vector3 t, Vector3 l)
        {
            float rp = 0, rq = 0;
            for (int i = 0; i < 3; i++) { rp += Math.Abs(Vector3.Dot(p.Axis(i), l)) * p.Half(i); rq += Math.Abs(Vector3.Dot(q.Axis(i), l)) * q.Half(i); }
            return Math.Abs(Vector3.Dot(t, l)) > rp + rq;
        }

        public static float SegmentSegmentDistance2(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps) return Vector3.Dot(r, r);
            if (a <= eps) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float bb = Vector3.Dot(d1, d2), denom = a * e - bb * bb;
                    s = denom > eps ? Mathf.Clamp01((bb * f - c * e) / denom) : 0;
                    t = (bb * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((bb - c) / a); }
                }
            }
            return ((p1 + d1 * s) - (p2 + d2 * t)).sqrMagnitude;
        }

        // A point in the overlap of two overlapping convex shapes, by alternating projections starting
        // from this shape's centre.
        public static Vector3 Contact(in PhysicsShape self, in PhysicsShape other)
        {
            Vector3 x = self.c, y = other.Closest(x);
            for (int i = 0; i < 32; i++)
            {
                Vector3 x2 = self.Closest(y);
                if ((x2 - y).sqrMagnitude < 1e-10f) break;
                x = x2; y = other.Closest(x);
            }
            return y;
        }
    }
}
