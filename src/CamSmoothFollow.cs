/*
 * Places a chase camera behind and above a target transform. It turns toward the car's travel
 * direction, lags on vertical moves, and adds shake and a boost push-in. CZCamera writes distance,
 * height, shake, boost state and the car's vertical velocity into the public fields. ComputeCamera
 * reads them, either from FixedUpdate or called directly with a step of 1 to snap. SetTarget must
 * come after Start, because it reads the starting offsets through the cached CZCamera.
 */
using System;
using UnityEngine;

[AddComponentMenu("Crazy Cars/Camera/Smooth Follow")]
public class CamSmoothFollow : MonoBehaviour
{
    private Transform target;
    private lwCar_Gameplay m_playerCar;
    public Vector3 targetOffset = Vector3.up;
    public float distance = 5f;
    public float height = 2f;
    public float rotationDamping = 3f;
    public bool m_bCutScenePlaying;
    public float m_fVibrationMagnitude;
    private CZCamera m_czcam;
    public bool m_bIsBoosting;
    public float m_fBoostDistCoef = 0.4f;
    public float m_fBoostHeightCoef = 0.1f;
    private Vector3 m_v3BoostDirection;
    private float m_fBoostCoef;
    public float m_fCarVelocityY;
    private float m_fCamVelocityY;
    private float m_fDeltaVelocityY;
    /// <summary>
    /// This is the smoothed chase direction, and the camera sits distance back along it.
    /// </summary>
    private Vector3 CurrentTargetDir = Vector3.forward;

    private void Start()
    {
        this.m_czcam = base.GetComponent<CZCamera>();
    }

    private void FixedUpdate()
    {
        if (!this.m_bCutScenePlaying && base.enabled)
        {
            this.ComputeCamera(Time.deltaTime);
        }
    }

    public void SetTarget(Transform tgt, lwCar_Gameplay playerCar)
    {
        this.target = tgt;
        this.m_playerCar = playerCar;
        // Starts from mode 0's low-speed offset whatever the current mode is.
        this.distance = this.m_czcam.lowSpeedDistance[0];
        this.height = this.m_czcam.lowSpeedHeight[0];
        this.ComputeCamera(1f);
    }

    public void ComputeCamera(float deltatime)
    {
        if (this.target)
        {
            Transform transform = base.transform;
            Vector3 targetPoint = this.target.position + this.targetOffset;
            Vector3 kinematicVelocity = this.m_playerCar.kinematicVelocity;
            // Velocity counts only when its forward part is at least 1, so slow, sideways or
            // reverse motion leaves the direction along the car's nose.
            if (Vector3.Dot(kinematicVelocity, this.target.forward) < 1f)
            {
                kinematicVelocity = Vector3.zero;
            }
            // At speed the velocity outweighs the unit forward vector: forward (0,0,1) plus
            // velocity (3,0,4) points along (3,0,5).
            Vector3 wantedDir = (this.target.forward + kinematicVelocity).normalized;
            this.CurrentTargetDir = Vector3.Slerp(this.CurrentTargetDir, wantedDir, this.rotationDamping * deltatime);
            Vector3 position = transform.position;
            Vector3 wantedPosition = targetPoint;
            wantedPosition -= this.CurrentTargetDir * this.distance;
            wantedPosition.y += this.height;
            position.x = wantedPosition.x;
            position.z = wantedPosition.z;
            // The camera's vertical velocity chases the car's, and their smoothed gap offsets the
            // height. A car that starts rising leaves the camera briefly lower (negative gap ×
            // 0.15). These lines use Time.deltaTime, not the deltatime argument.
            this.m_fCamVelocityY = Mathf.Lerp(this.m_fCamVelocityY, this.m_fCarVelocityY, Time.deltaTime * 5f);
            this.m_fDeltaVelocityY = Mathf.Lerp(this.m_fDeltaVelocityY, this.m_fCamVelocityY - this.m_fCarVelocityY, Time.deltaTime * 5f);
            position.y = wantedPosition.y + (this.m_fDeltaVelocityY * 0.15f);
            transform.position = position;
            // Aims at a point half the height above the target point.
            targetPoint += Vector3.up * (this.height * 0.5f);
            transform.LookAt(targetPoint, Vector3.up);
            if (this.m_fVibrationMagnitude > 0f)
            {
                // Shake is added after LookAt, so it moves the camera without turning it.
                transform.position += UnityEngine.Random.rotation * new Vector3(0f, 0f, this.m_fVibrationMagnitude);
            }
            // This block keeps running after boost ends, while the coefficient eases back to 0.
            // The coefficient rises by 1.5 per second up to 1 and falls by 1.8 per second. At full
            // boost with height 1.2 and distance 5, the camera moves 2 along its view and 0.12
            // down.
            if (this.m_bIsBoosting || (this.m_fBoostCoef > 0f))
            {
                this.m_v3BoostDirection = ((Vector3.up * this.height) * -this.m_fBoostHeightCoef) + ((transform.forward * this.distance) * this.m_fBoostDistCoef);
                if (this.m_bIsBoosting)
                {
                    this.m_fBoostCoef += Time.deltaTime * 1.5f;
                }
                else
                {
                    this.m_fBoostCoef -= Time.deltaTime * 1.8f;
                }
                this.m_fBoostCoef = Mathf.Clamp01(this.m_fBoostCoef);
                transform.position += this.m_v3BoostDirection * this.m_fBoostCoef;
            }
        }
    }
}
