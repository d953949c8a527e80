// Stand-in for the Unity engine's physics Joint and FixedJoint (UnityEngine), written for this game's scripts.
// Simple, not accurate: after each physics step a joint on a dynamic Rigidbody holds that body fixed to its connected
// body (or to the world when connectedBody is null) as they were placed when the connection or anchor was last set:
// the anchor point is kept at the same spot on the connected body and the relative rotation is kept, and the body
// takes the connected body's velocity there.
using System;

namespace UnityEngine
{
    public class Joint : Component
    {
        Rigidbody m_connected;
        Vector3 m_anchor;

        public Rigidbody connectedBody { get => m_connected; set { m_connected = value; st.bound = false; } }
        public Vector3 anchor { get => m_anchor; set { m_anchor = value; st.bound = false; } }

        internal sealed class State
        {
            public bool bound;
            public Vector3 connectedAnchor;          // in the connected body's frame, or world
            public Quaternion relRot = Quaternion.identity;
        }
        internal readonly State st = new State();

        internal void Solve()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body == null || body.isKinematic) return;
            Transform t = transform;
            Rigidbody other = m_connected;
            if (other != null && !other.gameObject.active) return;
            if (!st.bound)
            {
                st.bound = true;
                Vector3 a = t.TransformPoint(m_anchor);
                st.connectedAnchor = other != null ? other.transform.InverseTransformPoint(a) : a;
                st.relRot = other != null ? Quaternion.Inverse(other.transform.rotation) * t.rotation : t.rotation;
                return;
            }
            Vector3 target = other != null ? other.transform.TransformPoint(st.connectedAnchor) : st.connectedAnchor;
            t.rotation = other != null ? other.transform.rotation * st.relRot : st.relRot;
            t.position += target - t.TransformPoint(m_anchor);
            body.m_velocity = other != null ? other.SolverPointVelocity(target) : Vector3.zero;
            body.m_angularVelocity = other != null && !other.isKinematic ? other.m_angularVelocity : Vector3.zero;
        }
    }

    public class FixedJoint : Joint { }
}
