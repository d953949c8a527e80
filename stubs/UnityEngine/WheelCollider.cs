// Stand-in for the Unity engine's physics wheel: WheelCollider, WheelHit, JointSpring and WheelFrictionCurve
// (UnityEngine), written for this game's scripts. A ray-cast wheel under its attached Rigidbody, driven by
// Physics.Step (simple, not accurate):
// - a ray from TransformPoint(center) down the wheel's -up, length suspensionDistance + radius, finds the ground
//   (triggers, wheels and the body's own colliders are skipped; layers follow the collision matrix);
// - suspension: spring * compression + damper * compression speed (compression 0..suspensionDistance; a stiff stop
//   beyond it), pushed along the wheel's up at the contact point;
// - drive: motorTorque / radius along the wheel's forward (turned by steerAngle about its up), limited to
//   1.5 * load * forwardFriction.stiffness; brake: up to brakeTorque / radius against the rolling speed, never
//   reversing it;
// - side grip: each step removes the fraction sidewaysFriction.stiffness (0..1) of the contact's sideways speed,
//   limited to 1.5 * load * sidewaysFriction.stiffness. Drive and grip act at the height of the body's centre of mass.
using System;

namespace UnityEngine
{
    public struct JointSpring
    {
        public float spring;
        public float damper;
    }

    public struct WheelFrictionCurve
    {
        public float stiffness;
    }

    public struct WheelHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public Vector3 forwardDir;
        public Vector3 sidewaysDir;
        public float force;
    }

    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public JointSpring suspensionSpring = new JointSpring { spring = 5500f, damper = 1000f };
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { stiffness = 1f };
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;

        internal bool m_grounded;
        internal WheelHit m_hit;
        internal float m_hitDistance;

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = m_grounded ? m_hit : default;
            return m_grounded;
        }

        internal const float Grip = 1.5f;

        // Forces of all wheels of one dynamic body for one step (called by Physics.Step before integration).
        internal static void Simulate(Rigidbody body, float dt)
        {
            var wheels = body.st.wheels;
            int grounded = 0;
            foreach (WheelCollider w in wheels)
            {
                w.m_grounded = false;
                if (!w.enabled) continue;
                Transform t = w.transform;
                float len = w.suspensionDistance + w.radius;
                if (Physics.Cast(t.TransformPoint(w.center), -t.up, 0f, len, Physics.CollisionMask(w.gameObject.layer), out RaycastHit h, body, true))
                {
                    w.m_grounded = true;
                    w.m_hitDistance = h.distance;
                    w.m_hit = new WheelHit { collider = h.collider, point = h.point, normal = h.normal };
                    grounded++;
                }
            }
            if (grounded == 0) return;
            float share = body.mass / grounded;

            // Suspension and drive.
            foreach (WheelCollider w in wheels)
            {
                if (!w.m_grounded) continue;
                Transform t = w.transform;
                Vector3 up = t.up, p = w.m_hit.point, n = w.m_hit.normal;
                float sd = Math.Max(w.suspensionDistance, 0f);
                float x = w.suspensionDistance + w.radius - w.m_hitDistance;
                Vector3 vrel = body.GetPointVelocity(p) - GroundVelocity(w.m_hit.collider, p);
                float load = w.suspensionSpring.spring * Math.Min(x, sd) - w.suspensionSpring.damper * Vector3.Dot(vrel, up);
                if (x > sd) load += share * (x - sd) / (dt * dt) * 0.2f;
                load = Math.Max(load, 0f);
                body.ApplyImpulse(up * (load * dt), p);

                Vector3 fwd = Quaternion.AngleAxis(w.steerAngle, up) * t.forward;
                fwd = (fwd - n * Vector3.Dot(fwd, n)).normalized;
                Vector3 side = Vector3.Cross(n, fwd);
                float cap = Grip * load * Math.Max(w.forwardFriction.stiffness, 0f);
                float drive = Mathf.Clamp(w.radius > 0f ? w.motorTorque / w.radius : 0f, -cap, cap);
                body.ApplyImpulse(fwd * (drive * dt), TirePoint(body, p, up));

                w.m_hit.force = load;
                w.m_hit.forwardDir = fwd;
                w.m_hit.sidewaysDir = side;
            }

            // Brake and side grip, one wheel after the other on the updated velocities.
            foreach (WheelCollider w in wheels)
            {
                if (!w.m_grounded) continue;
                Vector3 up = w.transform.up, fwd = w.m_hit.forwardDir, side = w.m_hit.sidewaysDir;
                Vector3 tp = TirePoint(body, w.m_hit.point, up);
                Vector3 vrel = body.GetPointVelocity(tp) - GroundVelocity(w.m_hit.collider, w.m_hit.point);
                float load = w.m_hit.force;

                float vf = Vector3.Dot(vrel, fwd);
                if (w.brakeTorque > 0f && w.radius > 0f)
                {
                    float jmax = Math.Min(w.brakeTorque / w.radius, Grip * load * Math.Max(w.forwardFriction.stiffness, 0f)) * dt;
                    float j = Mathf.Clamp(-vf / body.InvMassAt(tp, fwd), -jmax, jmax);
                    body.ApplyImpulse(fwd * j, tp);
                    vrel = body.GetPointVelocity(tp) - GroundVelocity(w.m_hit.collider, w.m_hit.point);
                }

                float vs = Vector3.Dot(vrel, side);
                float k = Math.Max(w.sidewaysFriction.stiffness, 0f);
                float smax = Grip * load * k * dt;
                float js = Mathf.Clamp(-vs * Math.Min(k, 1f) / body.InvMassAt(tp, side), -smax, smax);
                body.ApplyImpulse(side * js, tp);
            }
        }

        // Drive and grip act at the contact moved to the height of the centre of mass (no roll or pitch from them).
        static Vector3 TirePoint(Rigidbody body, Vector3 p, Vector3 up) => p + up * Vector3.Dot(body.worldCenterOfMass - p, up);

        static Vector3 GroundVelocity(Collider c, Vector3 p)
        {
            Rigidbody rb = c != null ? c.m_body : null;
            return rb != null ? rb.SolverPointVelocity(p) : Vector3.zero;
        }
    }
}
