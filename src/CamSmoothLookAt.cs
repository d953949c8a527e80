/*
 * A free camera, flown with the Sideways, Upwards and Forwards axes, that keeps turning to face
 * the target's center of mass. The mouse wheel zooms the field of view between 10 and 60 degrees.
 * Input moves a goal position m_Pos, and the transform eases toward it. OnEnable restarts the goal
 * at the current position so the camera does not drift back to an old one, and OnDisable restores
 * the field of view read in Start.
 */
using UnityEngine;

public class CamSmoothLookAt : MonoBehaviour
{
    public Transform target;
    private Vector3 m_Pos;
    private float m_fov;
    private float m_savedFov;
    private UnityEngine.Camera m_Camera;
    private float damping = 6f;
    private float minFov = 10f;
    private float maxFov = 60f;
    private float fovSensitivity = 20f;
    private float fovDamping = 4f;
    private float moveSpeed = 2f;
    private float moveDamping = 5f;

    private void LateUpdate()
    {
        if (this.target)
        {
            Vector3 worldCenterOfMass;
            if (this.target.rigidbody)
            {
                worldCenterOfMass = this.target.rigidbody.worldCenterOfMass;
            }
            else
            {
                worldCenterOfMass = this.target.position;
            }
            float moveStep = this.moveSpeed * Time.deltaTime;
            this.m_Pos += Input.GetAxis("Sideways") * base.transform.right * moveStep;
            this.m_Pos += Input.GetAxis("Upwards") * base.transform.up * moveStep;
            // Forward travel uses the view direction flattened to the ground, so looking up or
            // down does not change height.
            this.m_Pos += Input.GetAxis("Forwards") * new Vector3(base.transform.forward.x, 0f, base.transform.forward.z).normalized * moveStep;
            base.transform.position = Vector3.Lerp(base.transform.position, this.m_Pos, this.moveDamping * Time.deltaTime);
            Quaternion wantedRotation = Quaternion.LookRotation(worldCenterOfMass - base.transform.position);
            base.transform.rotation = Quaternion.Slerp(base.transform.rotation, wantedRotation, Time.deltaTime * this.damping);
            if (this.m_Camera)
            {
                // Scrolling up lowers the field of view, which zooms in.
                this.m_fov -= Input.GetAxis("Mouse ScrollWheel") * this.fovSensitivity;
                this.m_fov = Mathf.Clamp(this.m_fov, this.minFov, this.maxFov);
                this.m_Camera.fieldOfView = Mathf.Lerp(this.m_Camera.fieldOfView, this.m_fov, this.fovDamping * Time.deltaTime);
            }
        }
    }

    private void OnDisable()
    {
        if (this.m_Camera)
        {
            this.m_Camera.fieldOfView = this.m_savedFov;
        }
    }

    private void OnEnable()
    {
        this.m_Pos = base.transform.position;
        // On the first enable this runs before Start, while m_Camera is still unset, so Start
        // reads the field of view instead.
        if (this.m_Camera)
        {
            this.m_fov = this.m_Camera.fieldOfView;
        }
    }

    private void Start()
    {
        this.m_Pos = base.transform.position;
        this.m_Camera = base.GetComponent<UnityEngine.Camera>();
        if (this.m_Camera)
        {
            this.m_fov = this.m_Camera.fieldOfView;
            this.m_savedFov = this.m_Camera.fieldOfView;
        }
        if (base.rigidbody)
        {
            base.rigidbody.freezeRotation = true;
        }
    }
}
