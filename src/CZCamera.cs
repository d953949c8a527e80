/*
 * Drives the race camera's mode, field of view and follow offset from the target car's speed, and
 * writes the results each frame into the CamSmoothFollow on the same object. Modes 0 and up are
 * chase modes, and their index picks entries from the four distance and height arrays. Modes -1 to
 * -4 pin the camera to fixed transforms on the car and turn the follow component off. Update
 * handles boost shake, the Camera button and the mode 2 tunnel offset. FixedUpdate then runs
 * UpdateCamera, which eases FOV, motion blur, height and distance.
 */
using System;
using UnityEngine;

[AddComponentMenu("Crazy Cars/Camera/CZC Camera")]
public class CZCamera : MonoBehaviour
{
    /// <summary>
    /// Negative values select a fixed mount on the car and the others index the speed arrays. The
    /// setter keeps non-negative values below the array length.
    /// </summary>
    private int m_CameraMode;
    private bool m_bIsEditorMod;
    public float minSpeed;
    public float lowSpeedFOV = 60f;
    public float highSpeedFOV = 90f;
    public float boostMaxFOV = 100f;
    public float FOVDamping = 5f;
    /// <summary>
    /// Each of these four arrays is indexed by a non-negative camera mode, so each needs at least
    /// as many entries as lowSpeedHeight, whose length bounds the mode in the setter. In
    /// micromachine games Awake overwrites entry 2.
    /// </summary>
    public float[] lowSpeedDistance = new float[] { 5f, 7f, 6f, 50f, 50f };
    public float[] highSpeedDistance = new float[] { 3.8f, 6.5f, 6f, 50f, 50f };
    public float[] lowSpeedHeight = new float[] { 1.2f, 4f, 1.2f, 4f, 4f };
    public float[] highSpeedHeight = new float[] { 1f, 3.8f, 1.2f, 4f, 4f };
    public float highSpeedValue = 60f;
    public bool updateFOV = true;
    public bool updateDistance = true;
    public bool updateHeight = true;
    /// <summary>
    /// Boost shake starts at m_fMaxVibration and falls linearly to zero over this many seconds of
    /// boosting.
    /// </summary>
    private float m_fTimeToMaxVibration = 2f;
    private float m_fMaxVibration = 0.0125f;
    private CamSmoothFollow camSmoothFollow;
    public lwCar_Gameplay targetCar;
    private MotionBlur blurPostProcess;
    private float m_fVibrationMagnitude;
    private float m_fBoostTimeAccum;
    // Read in Awake: a field initializer reached GameSingleton.Instance while the prefab was built
    // with the assets, inside the singleton's own Awake.
    private NeverEndingPath m_PathAdapter;
    private float m_fPrevTargetSpeed;
    private float m_fPrevAccelerationfactor;
    private bool m_bCutScenePlaying;
    /// <summary>
    /// These are the mode 2 offsets. Update eases height and distance toward the out-of-tunnel pair
    /// when NeedLights is false and toward the inside pair when it is true.
    /// </summary>
    private float m_fPosOutOfTunnelHeight = 15f;
    private float m_fPosInsideTunnelHeight = 8f;
    private float m_fPosOutOfTunnelDistance = 22f;
    private float m_fPosInsideTunnelDistance = 15f;

    public bool IsEditorMod
    {
        get
        {
            return this.m_bIsEditorMod;
        }
    }

    public int CameraMode
    {
        get
        {
            return this.m_CameraMode;
        }
        set
        {
            // Any mode at or past the array length (5 or more here) becomes -1. Negative values
            // are stored as given, so -2 to -4 pass through.
            if (value >= this.lowSpeedHeight.Length)
            {
                this.m_CameraMode = -1;
            }
            else
            {
                this.m_CameraMode = value;
            }
            // Only mode -1 hides the player car; the other fixed mounts keep it visible.
            this.SetPlayerCarVisible(!(this.CameraMode == -1));
        }
    }

    public bool CutScenePlaying
    {
        get
        {
            return this.m_bCutScenePlaying;
        }
        set
        {
            this.m_bCutScenePlaying = value;
            // While a cutscene plays the car stays visible in every mode.
            this.SetPlayerCarVisible(this.m_bCutScenePlaying || !(this.CameraMode == -1));
        }
    }

    private void Awake()
    {
        this.camSmoothFollow = base.GetComponent<CamSmoothFollow>();
        this.blurPostProcess = base.GetComponent<MotionBlur>();
        this.m_PathAdapter = GameSingleton.Instance.pathAdapter;
        GameContext context = GameSingleton.Instance.context;
        // Micromachine games lock to mode 2 and start its chase offset at the out-of-tunnel
        // values, 22 back and 15 up, for both speed ends.
        if (context.GetIsMicromachine())
        {
            this.m_CameraMode = 2;
            this.lowSpeedDistance[this.m_CameraMode] = this.m_fPosOutOfTunnelDistance;
            this.highSpeedDistance[this.m_CameraMode] = this.m_fPosOutOfTunnelDistance;
            this.lowSpeedHeight[this.m_CameraMode] = this.m_fPosOutOfTunnelHeight;
            this.highSpeedHeight[this.m_CameraMode] = this.m_fPosOutOfTunnelHeight;
        }
        else
        {
            this.m_CameraMode = 0;
        }
        base.camera.fieldOfView = this.lowSpeedFOV;
        // Below quality level 5 the post effects are removed. Nulling the blur reference lets
        // UpdateCamera skip blur later.
        if (QualitySettings.GetQualityLevel() < 5)
        {
            GlowEffect glow = base.GetComponent<GlowEffect>();
            if (glow != null)
            {
                UnityEngine.Object.Destroy(glow);
            }
            ContrastStretchEffect contrastStretch = base.GetComponent<ContrastStretchEffect>();
            if (contrastStretch != null)
            {
                UnityEngine.Object.Destroy(contrastStretch);
            }
            BloomAndLensFlares bloom = base.GetComponent<BloomAndLensFlares>();
            if (bloom != null)
            {
                UnityEngine.Object.Destroy(bloom);
            }
            if (this.blurPostProcess != null)
            {
                UnityEngine.Object.Destroy(this.blurPostProcess);
                this.blurPostProcess = null;
            }
        }
    }

    private void Update()
    {
        if (this.targetCar && this.targetCar.isBoosting && !this.m_bCutScenePlaying)
        {
            this.m_fBoostTimeAccum += Time.deltaTime;
            // t rises from 0 to 1 over m_fTimeToMaxVibration seconds, so the shake fades out.
            // After 1 s of boost it is 0.0125 × 0.5 = 0.00625, and from 2 s on it is zero.
            this.m_fVibrationMagnitude = Mathf.Lerp(this.m_fMaxVibration, 0f, Mathf.InverseLerp(0f, this.m_fTimeToMaxVibration, Mathf.Clamp(this.m_fBoostTimeAccum, 0f, this.m_fTimeToMaxVibration)));
        }
        else
        {
            this.m_fBoostTimeAccum = 0f;
            this.m_fVibrationMagnitude = 0f;
        }
        this.camSmoothFollow.m_fVibrationMagnitude = this.m_fVibrationMagnitude;
        if (this.targetCar != null)
        {
            // Only chase mode 0 gets the boost push-in.
            this.camSmoothFollow.m_bIsBoosting = (this.CameraMode == 0) ? this.targetCar.isBoosting : false;
            // The follow component uses the car's vertical velocity to make the camera height lag
            // behind sudden vertical moves.
            this.camSmoothFollow.m_fCarVelocityY = this.targetCar.rigidbody.velocity.y;
        }
        // Mode 2 ignores the Camera button. Stepping goes 0 → 1 → -1 → 0, because a next value of
        // 2 is replaced by -1. From -2, -3 or -4 it steps up by one toward -1, and from 3 it goes
        // to 4 and then, through the setter, to -1.
        if (((this.CameraMode != 2) && Input.GetButtonDown("Camera")) && !this.m_bCutScenePlaying)
        {
            int nextMode = this.CameraMode + 1;
            if (nextMode != 2)
            {
                this.CameraMode++;
            }
            else
            {
                this.CameraMode = -1;
            }
        }
        // The four fixed mounts snap the camera to a transform on the car each frame with the
        // follow component off. Their shake offset is four times the chase-mode one.
        if (this.CameraMode == -1)
        {
            if (this.targetCar && !this.m_bCutScenePlaying)
            {
                this.camSmoothFollow.enabled = false;
                base.transform.position = this.targetCar.FixedCamPos.position;
                base.transform.rotation = this.targetCar.FixedCamPos.rotation;
                if (this.m_fVibrationMagnitude > 0f)
                {
                    base.transform.position += UnityEngine.Random.rotation * new Vector3(0f, 0f, this.m_fVibrationMagnitude * 4f);
                }
            }
        }
        else if (this.CameraMode == -2)
        {
            if (this.targetCar && !this.m_bCutScenePlaying)
            {
                this.camSmoothFollow.enabled = false;
                base.transform.position = this.targetCar.FixedCamRetro.position;
                base.transform.rotation = this.targetCar.FixedCamRetro.rotation;
                if (this.m_fVibrationMagnitude > 0f)
                {
                    base.transform.position += UnityEngine.Random.rotation * new Vector3(0f, 0f, this.m_fVibrationMagnitude * 4f);
                }
            }
        }
        else if (this.CameraMode == -3)
        {
            if (this.targetCar && !this.m_bCutScenePlaying)
            {
                this.camSmoothFollow.enabled = false;
                base.transform.position = this.targetCar.FixedCamProfile.position;
                base.transform.rotation = this.targetCar.FixedCamProfile.rotation;
                if (this.m_fVibrationMagnitude > 0f)
                {
                    base.transform.position += UnityEngine.Random.rotation * new Vector3(0f, 0f, this.m_fVibrationMagnitude * 4f);
                }
            }
        }
        else if (this.CameraMode == -4)
        {
            if (this.targetCar && !this.m_bCutScenePlaying)
            {
                this.camSmoothFollow.enabled = false;
                base.transform.position = this.targetCar.FixedCamPosFront.position;
                base.transform.rotation = this.targetCar.FixedCamPosFront.rotation;
                if (this.m_fVibrationMagnitude > 0f)
                {
                    base.transform.position += UnityEngine.Random.rotation * new Vector3(0f, 0f, this.m_fVibrationMagnitude * 4f);
                }
            }
        }
        else
        {
            // Any non-negative mode hands positioning back to CamSmoothFollow.
            this.camSmoothFollow.enabled = true;
        }
        // Out of the tunnel the mode 2 offset grows by one unit per second. The <= test lets it
        // pass the out-of-tunnel value by up to one frame's step. Only the low arrays are tested,
        // and both speed ends move together.
        if (!this.m_PathAdapter.NeedLights)
        {
            if (this.CameraMode == 2)
            {
                if (this.lowSpeedHeight[2] <= this.m_fPosOutOfTunnelHeight)
                {
                    this.lowSpeedHeight[2] += Time.deltaTime;
                    this.highSpeedHeight[2] += Time.deltaTime;
                }
                if (this.lowSpeedDistance[2] <= this.m_fPosOutOfTunnelDistance)
                {
                    this.lowSpeedDistance[2] += Time.deltaTime;
                    this.highSpeedDistance[2] += Time.deltaTime;
                }
            }
        }
        else if (this.CameraMode == 2)
        {
            // Inside the tunnel it shrinks by a fixed 0.15 per frame, not per second, until it
            // drops under the inside values.
            if (this.lowSpeedHeight[2] >= this.m_fPosInsideTunnelHeight)
            {
                this.lowSpeedHeight[2] -= 0.15f;
                this.highSpeedHeight[2] -= 0.15f;
            }
            if (this.lowSpeedDistance[2] >= this.m_fPosInsideTunnelDistance)
            {
                this.lowSpeedDistance[2] -= 0.15f;
                this.highSpeedDistance[2] -= 0.15f;
            }
        }
    }

    private void FixedUpdate()
    {
        this.UpdateCamera();
    }

    public void SetPlayerCarVisible(bool carVisible)
    {
        // The mask lists the layers to hide. The two GUI layers and layer 2 (bit value 4) are
        // always hidden, plus the player car layer when the car must not be seen. The culling mask
        // is the complement, so every other layer renders.
        int mask = (1 << LayerMask.NameToLayer("GUIPersp")) | (1 << LayerMask.NameToLayer("GUI"));
        mask |= 4;
        if (!carVisible)
        {
            mask |= 1 << LayerMask.NameToLayer("PlayerCarRenderer");
        }
        base.camera.cullingMask = ~mask;
    }

    public void UpdateCamera()
    {
        if (this.targetCar && !this.m_bCutScenePlaying)
        {
            // Update positions the fixed mounts. The chase settings below apply only to modes 0
            // and up, which also keeps the array reads in range.
            if (this.CameraMode < 0)
            {
                return;
            }
            this.camSmoothFollow.enabled = true;
            Camera camera = base.camera;
            float speed = this.targetCar.speed;
            float forwardSpeed = Vector3.Dot(this.targetCar.transform.forward, this.targetCar.kinematicVelocity);
            // This is 0 at minSpeed and 1 at highSpeedValue, clamped between. With minSpeed 0 and
            // highSpeedValue 60, a speed of 30 gives 0.5.
            float speedFactor = Mathf.InverseLerp(this.minSpeed, this.highSpeedValue, speed);
            if (this.blurPostProcess != null)
            {
                // The first factor is 1 at a step of 0.016 s or less and 0 at 0.05 s or more,
                // which turns blur off at low frame rates. The second runs from 0 to 0.3 without
                // boost and from 0.3 to 0.7 with it, so at speedFactor 0.5 without boost the
                // result is 0.15.
                this.blurPostProcess.blurAmount = Mathf.Clamp01(Mathf.InverseLerp(0.05f, 0.016f, Time.deltaTime)) * Mathf.Lerp(this.targetCar.isBoosting ? 0.3f : 0f, this.targetCar.isBoosting ? 0.7f : 0.3f, speedFactor);
            }
            // Called from FixedUpdate, Time.deltaTime is the fixed step, so this is the speed
            // change per physics step scaled to per second. It holds only if m_fPrevTargetSpeed is
            // stored on every call.
            float acceleration = (speed - this.m_fPrevTargetSpeed) / Time.deltaTime;
            float accelerationfactor = (acceleration > 0f) ? 1f : 0f;
            accelerationfactor = Mathf.Lerp(this.m_fPrevAccelerationfactor, accelerationfactor, Time.deltaTime);
            this.m_fPrevTargetSpeed = speed;
            this.m_fPrevAccelerationfactor = accelerationfactor;
            if (this.updateFOV)
            {
                float fov = camera.fieldOfView;
                // When the car moves forward under throttle or gains speed, the target FOV follows
                // speed, e.g. 60 + 30 × 0.5 = 75 with the defaults.
                if ((forwardSpeed > 0f) && ((this.targetCar.CarControl.ThrottleAxis > 0.1f) || (acceleration > 0f)))
                {
                    fov = this.lowSpeedFOV + ((this.highSpeedFOV - this.lowSpeedFOV) * speedFactor);
                }
                else if (this.targetCar.CarControl.ThrottleAxis < 0f)
                {
                    // Braking while reversing drops straight to the low FOV. Braking hard while
                    // still moving forward scales the widening by 1 + 0.5 × throttle, so full
                    // brake (-1) halves it. Light braking, and any case not matched above, keeps
                    // the current FOV as the target.
                    if (forwardSpeed < 0f)
                    {
                        fov = this.lowSpeedFOV;
                    }
                    else if (this.targetCar.CarControl.ThrottleAxis < -0.5f)
                    {
                        fov = this.lowSpeedFOV + (((this.highSpeedFOV - this.lowSpeedFOV) * speedFactor) * (1f + (0.5f * this.targetCar.CarControl.ThrottleAxis)));
                    }
                }
                // The damped value is clamped between lowSpeedFOV and boostMaxFOV; the targets
                // above never pass highSpeedFOV.
                fov = Mathf.Lerp(camera.fieldOfView, fov, this.FOVDamping * Time.deltaTime);
                camera.fieldOfView = Mathf.Clamp(fov, this.lowSpeedFOV, this.boostMaxFOV);
            }
            if (this.camSmoothFollow)
            {
                if (this.updateHeight)
                {
                    // CameraMode indexes the arrays, and the early return above keeps it
                    // non-negative.
                    this.camSmoothFollow.height = Mathf.Lerp(this.lowSpeedHeight[this.CameraMode], this.highSpeedHeight[this.CameraMode], speedFactor);
                }
                if (this.updateDistance)
                {
                    // Dividing by the current FOV shortens the chase as the FOV widens: 5 × 60 /
                    // 75 = 4.
                    float distance = Mathf.Lerp(this.lowSpeedDistance[this.CameraMode], this.highSpeedDistance[this.CameraMode], speedFactor) * (this.lowSpeedFOV / camera.fieldOfView);
                    // The lerped value is treated as the slant distance, and this gives the
                    // horizontal leg. For example, sqrt(5² - 1.2²) ≈ 4.85. A distance below the
                    // height puts the camera straight above the car.
                    distance = Mathf.Sqrt(Mathf.Max(0f, (distance * distance) - (this.camSmoothFollow.height * this.camSmoothFollow.height)));
                    this.camSmoothFollow.distance = distance;
                }
            }
        }
    }

    public void SwitchTrailerCamera()
    {
        // Keypad0 toggles editor mode. While it is on, Keypad1 to Keypad8 pick modes, and only the
        // first key down in this chain counts.
        if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            this.m_bIsEditorMod = !this.m_bIsEditorMod;
        }
        if (this.m_bIsEditorMod)
        {
            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                this.CameraMode = -1;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad2))
            {
                this.CameraMode = 0;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad3))
            {
                this.CameraMode = 1;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad4))
            {
                this.CameraMode = 2;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad5))
            {
                this.CameraMode = -2;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad6))
            {
                this.CameraMode = -3;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad7))
            {
                this.CameraMode = -4;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad8))
            {
                // 3 is below the array length, so the setter keeps it as a chase mode.
                this.CameraMode = 3;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad9))
            {
                // Keypad9 ends a cutscene. CutScenePlaying is cleared before UpdateCamera, which
                // does nothing while it is set. ComputeCamera(1f) then snaps the follow: with
                // rotationDamping 3 the Slerp factor passes 1 and is clamped, so the direction
                // jumps straight to the wanted one.
                this.camSmoothFollow.m_bCutScenePlaying = false;
                this.camSmoothFollow.enabled = true;
                this.CutScenePlaying = false;
                base.enabled = true;
                this.UpdateCamera();
                this.camSmoothFollow.ComputeCamera(1f);
            }
        }
    }
}
