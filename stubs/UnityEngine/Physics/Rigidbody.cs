// Stand-in for the Unity engine: Rigidbody (integrated by Physics.Simulate), ForceMode and RigidbodyConstraints. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has Acceleration and VelocityChange; here any mode other than Force
    /// acts as Impulse in AddForce and AddTorque.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1 }

    /// <summary>
    /// Unity also defines None and the combined FreezePosition, FreezeRotation and FreezeAll
    /// values, which this stub lacks.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        float massValue = 1;
        Vector3 force, torque;
        Vector3? pendingPosition;
        Quaternion? pendingRotation;
        Vector3 velocity, spin;

        public float mass { get => massValue; set => massValue = Math.Max(1e-7f, value); }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = .05f;

        public Vector3 position { get => transform.position; set { transform.position = value; pendingPosition = null; } }
        public Quaternion rotation { get => transform.rotation; set { transform.rotation = value; pendingRotation = null; } }
        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public Vector3 angularVelocity { get => spin; set => spin = value; }

        /// <summary>
        /// Both come from one solid box around the colliders' combined bounds, and neither can be
        /// set, unlike Unity, which derives them from each collider's own shape and lets scripts
        /// set them.
        /// </summary>
        public Vector3 centerOfMass { get { MassFrame(out Vector3 c, out _); return c; } }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;
        public Vector3 inertiaTensor { get { MassFrame(out _, out Vector3 i); return i; } }

        // Enabled, non-trigger colliders on active objects of this body's hierarchy that belong to this body.
        internal List<Collider> AttachedColliders()
        {
            var list = new List<Collider>();
            foreach (var c in gameObject.GetComponentsInChildren<Collider>())
                if (c && c.enabled && !c.isTrigger && c.attachedRigidbody == this) list.Add(c);
            return list;
        }

        // Centre and diagonal inertia of the colliders' combined bounds in the body's axes, as a solid box.
        void MassFrame(out Vector3 centre, out Vector3 inertia)
        {
            Vector3 p = transform.position; Quaternion qi = Quaternion.Inverse(transform.rotation);
            Vector3 min = Vector3.positiveInfinity, max = Vector3.negativeInfinity; bool any = false;
            foreach (var c in AttachedColliders())
            {
                Bounds b = c.WorldShape().InFrame(p, qi).Aabb();
                min = Vector3.Min(min, b.min); max = Vector3.Max(max, b.max); any = true;
            }
            Vector3 size = any ? max - min : Vector3.zero;
            centre = any ? (min + max) * .5f : Vector3.zero;
            float k = massValue / 12f, floor = 1e-4f;
            inertia = new Vector3(Math.Max(floor, k * (size.y * size.y + size.z * size.z)),
                Math.Max(floor, k * (size.x * size.x + size.z * size.z)), Math.Max(floor, k * (size.x * size.x + size.y * size.y)));
        }

        // World torque to world angular acceleration through the inertia tensor in the body's axes.
        Vector3 ApplyInverseInertia(Vector3 worldTorque, Vector3 inertia)
        {
            Quaternion q = transform.rotation; Vector3 l = Quaternion.Inverse(q) * worldTorque;
            return q * new Vector3(l.x / inertia.x, l.y / inertia.y, l.z / inertia.z);
        }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force) force += f; else velocity += f / massValue;
        }

        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force) torque += t; else spin += ApplyInverseInertia(t, inertiaTensor);
        }

        public void AddForceAtPosition(Vector3 f, Vector3 point, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            Vector3 arm = point - worldCenterOfMass;
            AddForce(f, mode);
            AddTorque(Vector3.Cross(arm, f), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(spin, worldPoint - worldCenterOfMass);

        public void MovePosition(Vector3 target) => pendingPosition = target;
        public void MoveRotation(Quaternion target) => pendingRotation = target;
        /// <summary>The stand-in's bodies never sleep.</summary>
        public void WakeUp() { }

        internal void ApplyPendingMoves()
        {
            if (pendingPosition.HasValue) transform.position = pendingPosition.Value;
            if (pendingRotation.HasValue) transform.rotation = pendingRotation.Value;
            pendingPosition = null; pendingRotation = null;
        }

        internal void ClearForces() => force = torque = Vector3.zero;

        // One semi-implicit Euler step about the centre of mass.
        internal void Integrate(float dt, Vector3 gravity)
        {
            MassFrame(out Vector3 centre, out Vector3 inertia);
            velocity += (force / massValue + (useGravity ? gravity : Vector3.zero)) * dt;
            spin += ApplyInverseInertia(torque, inertia) * dt;
            ClearForces();
            velocity *= 1f / (1f + dt * Math.Max(0, linearDamping));
            spin *= 1f / (1f + dt * Math.Max(0, angularDamping));
            var k = constraints;
            if ((k & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0;
            if ((k & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0;
            if ((k & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
            if ((k & RigidbodyConstraints.FreezeRotationX) != 0) spin.x = 0;
            if ((k & RigidbodyConstraints.FreezeRotationY) != 0) spin.y = 0;
            if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) spin.z = 0;

            Quaternion q = transform.rotation;
            Vector3 com = transform.position + q * centre + velocity * dt;
            // Spin is never capped here, unlike Unity, which limits it to maxAngularVelocity (7
            // rad/s by default).
            float speed = spin.magnitude;
            if (speed * dt > 1e-9f)
            {
                q = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, spin / speed) * q;
                float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                if (n > 0) q = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
            }
            transform.SetPositionAndRotation(com - q * centre, q);
        }
    }
}
