// Stand-in for the Unity engine's physics: Rigidbody, ForceMode and ConstantForce (UnityEngine), written for this
// game's scripts. Forces are collected and applied by Physics.Step each fixed step (simple, not accurate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        float m_mass = 1f;
        internal Vector3 m_velocity, m_angularVelocity;
        // Collected until the next step: linear acceleration (m/s²) and velocity change (m/s); torque (N·m), angular
        // impulse (N·m·s), angular acceleration (rad/s²) and angular velocity change (rad/s).
        internal Vector3 m_accel, m_dv, m_torque, m_torqueImpulse, m_angAccel, m_dw;

        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public bool useGravity = true;
        public bool freezeRotation;
        public Vector3 centerOfMass;   // local; (0,0,0) unless set

        // Per-step state of the simulation (not copied by Instantiate).
        internal sealed class State
        {
            public Vector3 prevPos, lastPos, kinVel;
            public Quaternion prevRot = Quaternion.identity;
            public bool hasLast, held;
            public Vector3 invInertia = new Vector3(1f, 1f, 1f);   // local principal axes
            public readonly List<Collider> colliders = new List<Collider>();
            public readonly List<WheelCollider> wheels = new List<WheelCollider>();
        }
        internal readonly State st = new State();

        public float mass { get => m_mass; set => m_mass = Math.Max(value, 1e-7f); }
        public Vector3 velocity { get => m_velocity; set => m_velocity = value; }
        public Vector3 angularVelocity { get => m_angularVelocity; set => m_angularVelocity = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_accel += force / m_mass; break;
                case ForceMode.Acceleration: m_accel += force; break;
                case ForceMode.Impulse: m_dv += force / m_mass; break;
                default: m_dv += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_torque += torque; break;
                case ForceMode.Acceleration: m_angAccel += torque; break;
                case ForceMode.Impulse: m_torqueImpulse += torque; break;
                default: m_dw += torque; break;
            }
        }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => m_velocity + Vector3.Cross(m_angularVelocity, worldPoint - worldCenterOfMass);

        // ---- used by Physics.Step ----

        // Velocity of a point as the solver sees it: kinematic bodies move with the velocity measured from their motion.
        internal Vector3 SolverPointVelocity(Vector3 p) => isKinematic ? st.kinVel : GetPointVelocity(p);

        // World inverse inertia applied to a vector (zero for kinematic or rotation-frozen bodies).
        internal Vector3 InvI(Vector3 v)
        {
            if (isKinematic || freezeRotation) return Vector3.zero;
            Quaternion r = transform.rotation;
            Vector3 l = Quaternion.Inverse(r) * v;
            return r * new Vector3(l.x * st.invInertia.x, l.y * st.invInertia.y, l.z * st.invInertia.z);
        }
        internal float InvMass => isKinematic ? 0f : 1f / m_mass;

        internal void ApplyImpulse(Vector3 j, Vector3 point)
        {
            if (isKinematic) return;
            m_velocity += j / m_mass;
            m_angularVelocity += InvI(Vector3.Cross(point - worldCenterOfMass, j));
        }

        // Inverse effective mass of the body at a point along a direction.
        internal float InvMassAt(Vector3 point, Vector3 dir)
        {
            if (isKinematic) return 0f;
            Vector3 r = point - worldCenterOfMass;
            return 1f / m_mass + Vector3.Dot(dir, Vector3.Cross(InvI(Vector3.Cross(r, dir)), r));
        }

        // Box inertia from the extent of the body's colliders in its own frame.
        internal void ComputeInertia()
        {
            Transform t = transform;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            var samples = new List<Sph>();
            foreach (Collider c in st.colliders) c.Samples(samples);
            foreach (Sph s in samples)
            {
                Vector3 l = t.InverseTransformPoint(s.c);
                min = Vector3.Min(min, l - Vector3.one * s.r);
                max = Vector3.Max(max, l + Vector3.one * s.r);
            }
            Vector3 size = samples.Count > 0 ? max - min : Vector3.one;
            size = Vector3.Max(size, Vector3.one * 0.1f);
            float k = m_mass / 12f;
            st.invInertia = new Vector3(1f / (k * (size.y * size.y + size.z * size.z)),
                                        1f / (k * (size.x * size.x + size.z * size.z)),
                                        1f / (k * (size.x * size.x + size.y * size.y)));
        }
    }

    // Force and torque applied to the Rigidbody on the same GameObject at every physics step.
    public class ConstantForce : Behaviour
    {
        public Vector3 force;
        public Vector3 relativeForce;
        public Vector3 torque;
    }
}
