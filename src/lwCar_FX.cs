/*
 * Drives a car's visual and audio feedback each frame from the state of sibling gameplay and
 * upgrade components. Start finds lwCar_Gameplay, lwCar_Upgrades and a child Sparks, places the
 * boost exhausts according to the selected car and turbo, then creates one AudioSource per sound
 * channel and loads that car's clips and gear thresholds. Update runs lights, drift smoke, sparks,
 * trails, shadows and sounds in that order; the sparks pass sets the friction flag that the sound
 * pass reads in the same frame. Boost exhaust flames and particles are animated last. Collisions
 * and other callers trigger one-off sounds through OnCollision, PlaySFX and PlayOneShotSFX, which
 * all share the single SFX audio source.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource) ) ]
[AddComponentMenu( "Crazy Cars/Car/FX" )]
public class lwCar_FX : MonoBehaviour
{
    /// <summary>
    /// Kind of impact passed to OnCollision to pick a collision clip; None plays nothing.
    /// </summary>
    public enum ShockType
    {
        None,
        Car,
        Obstacle,
        Tunnel,
        Wall
    }

    public TrailRenderer[] lightTrails;
    public TrailRenderer[] speedTrails;
	public Light leftLight;
	public Light rightLight;
	public GameObject brakeLights;

    /// <summary>
    /// Optional; when left null, Start skips the smoke setup and UpdateSmokes does nothing.
    /// </summary>
    public ParticleEmitter driftSmokeParticles = null;
    /// <summary>
    /// Taken from renderer.material in Start, which gives this renderer its own material instance,
    /// so tint changes affect only this car's smoke.
    /// </summary>
    private Material m_smokeMaterial;
    private Sparks m_sparks;

    public Transform m_LeftBoostExhaust;
    public Transform m_RightBoostExhaust;

    private Renderer m_LeftBoostExhaustRenderer;
    private Renderer m_RightBoostExhaustRenderer;
    public ParticleEmitter m_LeftBoostParticles;
    public ParticleEmitter m_RightBoostParticles;

    public Transform m_rBreakLight2;
    public Transform[] m_breakRenderer;
    /// <summary>
    /// These two flags record which brake-light look was last applied, so UpdateLights changes
    /// renderers and scales only when the throttle crosses between braking and not braking.
    /// </summary>
    private bool m_bIsAlreadyBreak = false;
    private bool m_bIsAlreadySpeed = false;

    public float maxLightAlpha = 0.8f;
    public float maxSpeedAlpha = 0.4f;

    /// <summary>
    /// Both limits are compared as squares against the car's squared kinematic velocity: trails
    /// appear above speedThreshold and reach full alpha at maxSpeed.
    /// </summary>
    public float speedThreshold = 65.0f;
    public float maxSpeed = 80.0f;

    /// <summary>
    /// Below the config drift amount threshold the smoke tint blends from Min to Med, and above it
    /// from Med to Max.
    /// </summary>
    public Color driftSmokeMinColor = new Color32(180, 180, 180, 10);
    public Color driftSmokeMedColor = new Color32(180, 180, 180, 50);
    public Color driftSmokeMaxColor = new Color32(180, 180, 180, 100);
    /// <summary>
    /// Local rotation of the smoke emitter captured in Start, reapplied on top of the
    /// velocity-facing rotation each frame.
    /// </summary>
    private Quaternion m_qInitialRotation = Quaternion.identity;

#region Sounds

    private AudioClip[] m_ClipArray;
    /// <summary>
    /// Progress of the boost sound sequence: NONE, start clip playing (BEGIN), looping clip (LOOP).
    /// </summary>
    private BOOST_STATE m_BoostState = BOOST_STATE.NONE;
    private BOOST_LOAD_STATE m_BoostLoadState = BOOST_LOAD_STATE.NONE;

    private AudioSource[] m_SoundArray;
    /// <summary>
    /// InitSounds creates one AudioSource per entry and Count sizes that array. The motor loops
    /// walk MOTOR_LOW through MOTOR_COM by index, so those three must stay adjacent and in this
    /// order.
    /// </summary>
    private enum CAR_SOUND
    {
        BOOST,
        DRIFT,
        REVERB,
        WIND,
        FRICTION,
        SFX,
        MOTOR_LOW,
        MOTOR_MED,
        MOTOR_COM,
        BOOST2,

        Count,
    }
    private enum BOOST_STATE
    {
        NONE,
        BEGIN,
        LOOP,
        END
    }
    private enum BOOST_LOAD_STATE
    {
        NONE,
        BEGIN,
        LOOP,
        END
    }

    /// <summary>
    /// Not assigned in this class; the sound code reads it as the throttle input, with negative
    /// values treated as braking.
    /// </summary>
    [HideInInspector] public float m_ThrottleAxis = 0;
    /// <summary>
    /// Gear last adopted by the gear-change logic; it also slows how fast m_fSoundSpeed rises in
    /// higher gears.
    /// </summary>
    private float m_fCurrentGear = 0;
    /// <summary>
    /// Time the car was first seen inside a tunnel; zero means not in a tunnel.
    /// </summary>
    private float m_fEnterTunnelTime = 0.0f;
    private bool m_bIsCarInFriction = false;
    private float[] m_fSpeedArray = null;
    /// <summary>
    /// Time of the last gear change; zero means no change is in progress and a new one may
    /// register.
    /// </summary>
    private float m_fGearChangeTime = 0.0f;
    /// <summary>
    /// Smoothed speed that drives motor pitch; it lags behind the real speed so the engine note
    /// does not jump.
    /// </summary>
    private float m_fSoundSpeed = 0.0f;
    /// <summary>
    /// Eased 0..1 engine ratio used during countdown, jumps and below the first gear threshold.
    /// </summary>
    private float m_fMotorStartRatio = 0.0f;

    public CarSoundData m_CarSoundData;
#endregion

    public GameObject m_softShadowObj;
    public GameObject m_hardShadowObj;
    /// <summary>
    /// Paired flags so the soft shadow renderer is toggled only once on entering and once on
    /// leaving a tunnel.
    /// </summary>
    private bool m_bIsInsideTunnel = false;
    private bool m_bIsOutOfTunnel = true;

    private lwCar_Gameplay m_car;
    private lwCar_Upgrades m_upCar;

    public bool trailEnabled
    {
        get
        {
            // Comparing squared values avoids a square root: with speedThreshold 65, trails show
            // once the squared speed exceeds 4225.
            return m_car.kinematicVelocitySqrMagnitude > speedThreshold * speedThreshold;
        }
    }

    void Start()
    {
        // m_car must be set before InitSounds runs, because ComputeGearSpeed reads its
        // MaxBoostSpeed.
        m_car = GetComponent<lwCar_Gameplay>();
        m_upCar = GetComponent<lwCar_Upgrades>();
        m_sparks = GetComponentInChildren<Sparks>();
		
		if( driftSmokeParticles )
        {
            m_smokeMaterial = driftSmokeParticles.renderer.material;
            m_qInitialRotation = driftSmokeParticles.transform.localRotation;
        }

        // ensure exhausts are in correct place
        GameContext ctx = GameSingleton.Instance.context;
        // The first entry of the current car's equipment list being positive is taken as turbo
        // equipped; the same test picks exhaust offsets here.
        bool hasTurboEquiped = ctx.GetCurrentCarUpdateEquipment()[0] > 0;
        int selectedCar = ctx.selectedCar;
        if (hasTurboEquiped)
        {
            if (selectedCar == 0)
            {
            	// With turbo on car 0, both exhausts move 0.18 down and 0.1 forward; the offsets
            	// add to the current local position, so they apply once per Start.
            	Vector3 additionalPos = Vector3.down * 0.18f + Vector3.forward * 0.1f;
                m_LeftBoostExhaust.transform.localPosition += additionalPos;
                m_RightBoostExhaust.transform.localPosition += additionalPos;
            }
        }
        else if (selectedCar == 1)
        {
            // Without turbo, car 1 spreads its exhausts 0.38 outward on each side and 0.1 forward.
            m_LeftBoostExhaust.transform.localPosition += Vector3.left * 0.38f + Vector3.forward * 0.1f;
            m_RightBoostExhaust.transform.localPosition += Vector3.right * 0.38f + Vector3.forward * 0.1f;

        }
        // Renderers are fetched after repositioning; Update turns them on and off with the boost.
        m_LeftBoostExhaustRenderer = m_LeftBoostExhaust.GetComponentInChildren<Renderer>();
        m_RightBoostExhaustRenderer = m_RightBoostExhaust.GetComponentInChildren<Renderer>();

        // Sound setup comes last because it needs m_car and the selected car index.
        InitSounds();
    }

    void OnDestroy()
    {
        // References are dropped on destruction; nothing else here is torn down.
        lightTrails = null;
        speedTrails = null;
        m_car = null;
        m_upCar = null;
        driftSmokeParticles = null;
        m_sparks = null;
    }

    void Update()
    {
        // UpdateSparks must run before UpdateSounds, since it resets and sets m_bIsCarInFriction,
        // which the friction sound reads.
        UpdateLights();
        UpdateSmokes();
        UpdateSparks();
        UpdateTrails(lightTrails, maxLightAlpha);
        UpdateTrails(speedTrails, maxSpeedAlpha);
        UpdateShadows();
        UpdateSounds();

        if (m_car.isBoosting)
        {
            float fSin, fScaleZ;
            if (!m_upCar.IsTurboEquiped)
            {
                // The flame flickers with a fast sine: without turbo, X scale ranges about -0.17
                // to 1.17 and Z scale about 0.33 to 1.67.
                fSin = Mathf.Sin(Time.timeSinceLevelLoad * 300.0f) / 1.5f + 0.5f;
                fScaleZ = fSin + 0.5f;
            }
            else
            {
                GameContext ctx = GameSingleton.Instance.context;
                if (ctx.selectedCar == 3 ||
                    ctx.selectedCar == 4)
                {
                    // Turbo on cars 3 and 4 uses a smaller offset (X about 0.13 to 1.47); other
                    // cars use +2.0 (X about 1.33 to 2.67); Z is always X plus 2.
                    fSin = Mathf.Sin(Time.timeSinceLevelLoad * 300.0f) / 1.5f + 0.8f;
                }
                else
                {
                    fSin = Mathf.Sin(Time.timeSinceLevelLoad * 300.0f) / 1.5f + 2.0f;
                }
                fScaleZ = fSin + 2.0f;
            }
            m_LeftBoostExhaustRenderer.enabled = true;
            m_RightBoostExhaustRenderer.enabled = true;
            m_LeftBoostExhaust.transform.localScale = new Vector3(fSin, 1, fScaleZ);
            m_RightBoostExhaust.transform.localScale = new Vector3(fSin, 1, fScaleZ);

            m_LeftBoostParticles.emit = true;
            m_LeftBoostParticles.localVelocity = new Vector3(0, -0.5f, -2);
            m_RightBoostParticles.emit = true;
            m_RightBoostParticles.localVelocity = new Vector3(0, -0.5f, -2);
        }
        else
        {
            m_LeftBoostExhaustRenderer.enabled = false;
            m_RightBoostExhaustRenderer.enabled = false;
            // A zero Z scale flattens the flame alongside disabling its renderer.
            m_LeftBoostExhaust.transform.localScale = new Vector3(1, 1, 0);
            m_RightBoostExhaust.transform.localScale = new Vector3(1, 1, 0);

            m_LeftBoostParticles.emit = false;
            m_RightBoostParticles.emit = false;
        }
	}

    /// <summary>
    /// Adds one AudioSource per CAR_SOUND entry to this game object, then loads the clips for the
    /// selected car.
    /// </summary>
    private void InitSounds()
    {
        // Create sounds
        m_SoundArray = new AudioSource[(int)CAR_SOUND.Count];
        int SoundCount = (int)CAR_SOUND.Count;
        for (int i = 0; i < SoundCount; i++)
        {
            m_SoundArray[i] = gameObject.AddComponent<AudioSource>();
        }

        ChangeMotorSounds(GameSingleton.Instance.context.selectedCar);
    }

    private void ChangeMotorSounds(int nNumType)
    {
        // When the car index is not below the prefab array length, nothing is loaded and the clip
        // array and sound data keep their previous values.
        if (m_SoundArray != null && nNumType < AssetHolder.get().CarClipsArray_Prefab.Length)
        {
            Clips clips = AssetHolder.get().CarClipsArray_Prefab[nNumType];
            m_ClipArray = clips.clips;
            m_CarSoundData = clips.data;

			// Gear thresholds depend on m_CarSoundData, so they are recomputed right after it is
			// assigned.
			ComputeGearSpeed();
			
			// Motor, drift, reverb, wind and friction sources loop from the start; their volume is
			// changed later rather than starting and stopping playback.
			ApplyClipToSound( m_SoundArray[(int)CAR_SOUND.MOTOR_LOW], m_ClipArray[(int)CLIP.MOTOR_LO] , true, true );
			ApplyClipToSound( m_SoundArray[(int)CAR_SOUND.MOTOR_MED], m_ClipArray[(int)CLIP.MOTOR_ME] , true, true );
			ApplyClipToSound( m_SoundArray[(int)CAR_SOUND.MOTOR_COM], m_ClipArray[(int)CLIP.MOTOR_CO] , true, true );

			ApplyClipToSound( m_SoundArray[(int)CAR_SOUND.DRIFT], m_ClipArray[(int)CLIP.DRIFT] , true, true );
			ApplyClipToSound( m_SoundArray[(int)CAR_SOUND.REVERB], m_ClipArray[(int)CLIP.TUN_LOOP] , true, true );
			ApplyClipToSound( m_SoundArray[(int)CAR_SOUND.WIND], m_ClipArray[(int)CLIP.WIND], true, true );
			ApplyClipToSound( m_SoundArray[(int)CAR_SOUND.FRICTION], m_ClipArray[(int)CLIP.FRIC], true, true );
			
			// The SFX source gets no clip here; PlaySFX and PlayOneShotSFX assign clips on demand.
			m_SoundArray[(int)CAR_SOUND.SFX].playOnAwake = false;
        }
    }



	
	/// <summary>
	/// Builds the gear speed thresholds by scaling each coefficient by the car's MaxBoostSpeed,
	/// e.g. MaxBoostSpeed 100 and coefficients 0.1, 0.3, 0.5, 0.7, 1.0 give 10, 30, 50, 70, 100.
	/// </summary>
	void ComputeGearSpeed()
	{
		m_fSpeedArray = null;
		if( m_CarSoundData != null && m_CarSoundData.fSpeedCoefArray != null )
		{
			int nCoefCount = m_CarSoundData.fSpeedCoefArray.Length;
			// With three or fewer coefficients, or no car, the array stays null and UpdateSounds
			// skips the gear-based motor branch.
			if( m_car != null && nCoefCount > 3 )
			{
				m_fSpeedArray = new float[ nCoefCount ];
				for( int i = 0 ; i < nCoefCount ; ++i )
				{
                    m_fSpeedArray[i] = m_car.MaxBoostSpeed * m_CarSoundData.fSpeedCoefArray[i];
				}
			}
		}
	}

    /// <summary>
    /// A null source or clip makes this do nothing; otherwise it sets loop and playOnAwake and
    /// starts playback only when bPlay is true.
    /// </summary>
    void ApplyClipToSound(AudioSource snd, AudioClip clip, bool bLoop, bool bPlay)
    {
        if (snd != null && clip != null)
        {
            snd.loop = bLoop;
            snd.clip = clip;
            snd.playOnAwake = bPlay;
            if (bPlay)
            {
                snd.Play();
            }
        }
    }

    /// <summary>
    /// Called every frame from Update. It smooths speed, runs the boost start/loop/end sequence,
    /// and sets volumes for drift or brake, tunnel reverb, wind or suction, and friction. It then
    /// sets motor pitch and volume by phase, jump state and gear.
    /// </summary>
    void UpdateSounds()
    {
        bool bPaused = GameContext.isPaused;
        GameState.Phase phase = GameSingleton.Instance.gameState.phase;
        bool bCountDown = (phase == GameState.Phase.CountDown);
        bool bRacing = (phase == GameState.Phase.Racing);
        // Sound is enabled only during countdown or racing, while not paused and not used in a
        // cutscene; each channel below mutes or stops when this is false.
        bool bEnableSound = (bCountDown || bRacing) && !bPaused && !m_car.bUsedInCutScene;

        AudioSource theSound = null;

        float maxBoostSpeed = m_car.MaxBoostSpeed;
        float minReverseSpeed = -10.0f;

        // Car speed
        float fDotCarSpeed = Mathf.Sign(Vector3.Dot(rigidbody.velocity, transform.forward));
        // The velocity's sign along the car's forward axis makes reversing negative; the result is
        // clamped to -10 .. MaxBoostSpeed.
        float fCarSpeed = Mathf.Clamp(m_car.velocityMagnitude * fDotCarSpeed, minReverseSpeed, maxBoostSpeed);
		
		if( m_fSoundSpeed < fCarSpeed )
		{
			// When the sound speed is below the real speed, it closes the gap at a rate shrinking
			// with gear: in gear 2 it closes 0.28 of the gap per second.
			m_fSoundSpeed += Time.deltaTime * (fCarSpeed - m_fSoundSpeed) * ( 0.4f - m_fCurrentGear * 0.06f );
		}
		else if( m_fSoundSpeed - fCarSpeed > 5.0f )
		{
			// A drop of more than 5 jumps halfway at once, e.g. sound 60 and car 50 give 55.
			m_fSoundSpeed = ( m_fSoundSpeed + fCarSpeed ) * 0.5f;
		}
		else
		{
			if( m_ThrottleAxis > 0.99f )
			{
				// Within 5 above the real speed, full throttle keeps raising the sound speed by
				// one unit per second; otherwise it eases toward the real speed.
				m_fSoundSpeed += Time.deltaTime;
			}
			else
			{
				m_fSoundSpeed = Mathf.Lerp( m_fSoundSpeed, fCarSpeed, Time.deltaTime );
			}
		}

        {// Boost sound
            theSound = m_SoundArray[(int)CAR_SOUND.BOOST];
            if (theSound != null)
            {
                if (!bEnableSound)
                {
                    theSound.Stop();
                    m_BoostState = BOOST_STATE.NONE;
                }
                else
                {
                    if (m_car.isBoosting)
                    {
                        if (!theSound.isPlaying)
                        {
                            // The begin clip does not loop, so when it stops playing the loop clip
                            // starts. LOOP has no case because a looping clip keeps isPlaying
                            // true.
                            switch (m_BoostState)
                            {
                                case BOOST_STATE.NONE:
                                    // Play begin loop
                                    if (!m_upCar.IsTurboEquiped)
                                    {
                                        theSound.clip = m_ClipArray[(int)CLIP.BOOST_ON];
                                    }
                                    else
                                    {
                                        theSound.clip = m_ClipArray[(int)CLIP.BOOST_ON2];
                                    }
                                    theSound.loop = false;
                                    theSound.Play();
                                    m_BoostState = BOOST_STATE.BEGIN;
                                    break;
                                case BOOST_STATE.BEGIN:
                                    // play loop
                                    if (!m_upCar.IsTurboEquiped)
                                    {
                                        theSound.clip = m_ClipArray[(int)CLIP.BOOST_LOOP];
                                    }
                                    else
                                    {
                                        theSound.clip = m_ClipArray[(int)CLIP.BOOST_LOOP2];
                                    }
                                    theSound.loop = true;
                                    theSound.Play();
                                    m_BoostState = BOOST_STATE.LOOP;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Releasing boost from BEGIN or LOOP plays the end clip once and resets
                        // the state, so the next boost starts with the begin clip again. Turbo
                        // selects the alternate clip set throughout.
                        if (m_BoostState == BOOST_STATE.BEGIN || m_BoostState == BOOST_STATE.LOOP)
                        {
                            // Play end loop
                            if (!m_upCar.IsTurboEquiped)
                            {
                                theSound.clip = m_ClipArray[(int)CLIP.BOOST_OFF];
                            }
                            else
                            {
                                theSound.clip = m_ClipArray[(int)CLIP.BOOST_OFF2];
                            }
                            theSound.loop = false;
                            theSound.Play();
                            m_BoostState = BOOST_STATE.NONE;
                        }
                    }
                }
            }
        }

        theSound = m_SoundArray[(int)CAR_SOUND.DRIFT];
        if (theSound != null)
        {
            // This channel carries either the brake or the drift clip and is silenced in the air;
            // the clip is reassigned only when it changes, so playback is not restarted every
            // frame.
            if (bEnableSound && (m_car.isDrifting || m_ThrottleAxis < 0 /* break */) && !m_car.isJumping)
            {
                if (m_ThrottleAxis < 0 && !m_car.isDrifting)
                {
                    // Playing break
                    if (theSound.clip != m_ClipArray[(int)CLIP.BRAKE])
                    {
                        theSound.clip = m_ClipArray[(int)CLIP.BRAKE];
                        theSound.Play();
                    }
                    // Brake volume grows with speed: with MaxBoostSpeed 100, speed 50 gives (50 -
                    // 10) / 85 ≈ 0.47, and 10 or below gives 0.
                    theSound.volume = Mathf.Clamp01((fCarSpeed - 10.0f) / (maxBoostSpeed - 15.0f));
                }
                else
                {
                    // Playing car drift
                    if (theSound.clip != m_ClipArray[(int)CLIP.DRIFT])
                    {
                        theSound.clip = m_ClipArray[(int)CLIP.DRIFT];
                        theSound.Play();
                    }
                    theSound.volume = 1.0f;
                }
            }
            else
            {
                // Muted by volume only; the looping clip keeps playing.
                theSound.volume = 0.0f;
            }
        }

        theSound = m_SoundArray[(int)CAR_SOUND.REVERB];
        if (theSound != null)
        {
            if (bEnableSound && GameSingleton.Instance.pathAdapter.IsInsideTunnel)
            {
                // The first frame in a tunnel only records the entry time; the volume starts to
                // rise from the next frame.
                if (m_fEnterTunnelTime == 0.0f)
                {
                    m_fEnterTunnelTime = Time.time;
                }
                else
                {
                    // Fades in over one second, scaled by smoothed speed: 0.5 s in at half
                    // MaxBoostSpeed gives 0.5 × 0.6 = 0.3.
                    theSound.volume = Mathf.Min( Time.time - m_fEnterTunnelTime, 1.0f) * Mathf.Lerp( 0.2f, 1.0f, m_fSoundSpeed / maxBoostSpeed );
                }
            }
            else
            {
                theSound.volume = 0.0f;
                // Clearing the entry time makes the next tunnel fade in again.
                m_fEnterTunnelTime = 0.0f;
            }
        }
        
        theSound = m_SoundArray[(int)CAR_SOUND.WIND];
        if (theSound != null)
        {
            if (!bEnableSound)
            {
                theSound.volume = 0.0f;
            }
            else
            {
                if (m_car.isInSuction)
                {
                    // Suck sound
                    if (theSound.clip != m_ClipArray[(int)CLIP.IN_SUC])
                    {
                        theSound.clip = m_ClipArray[(int)CLIP.IN_SUC];
                        theSound.Play();
                    }
                }
                else
                {
                    // Wind sound
                    if (theSound.clip != m_ClipArray[(int)CLIP.WIND])
                    {
                        theSound.clip = m_ClipArray[(int)CLIP.WIND];
                        theSound.Play();
                    }
                }
                // Lerp clamps its factor, so reversing gives 0 and speed 50 of 100 gives 0.3.
                theSound.volume = Mathf.Lerp( 0.0f, 0.6f, fCarSpeed / maxBoostSpeed);
            }

        }
        
        theSound = m_SoundArray[(int)CAR_SOUND.FRICTION];
        if (theSound != null)
        {
            // Follows the friction flag set by UpdateSparks this frame.
            if( !bEnableSound || !m_bIsCarInFriction )
            {
                theSound.volume = 0.0f;
            }
            else
            {
                theSound.volume = 1.0f;
            }
        }

        
        // Update motor sounds
		if( !bEnableSound )
		{
			// Gear -1 tells ApplyPitchAndVolumeToMotorSounds to mute all motor sources; the start
			// ratio is reset so the next start eases up from zero.
			ApplyPitchAndVolumeToMotorSounds( -1, 0.0f, 0.0f );
			m_fMotorStartRatio = 0.0f;
		}
		else if( GameSingleton.Instance.gameState.phase == GameState.Phase.Initialization )
		{
			ApplyPitchAndVolumeToMotorSounds( -1, 0.0f, 0.0f );
			m_fMotorStartRatio = 0.0f;			
		}
		else if( GameSingleton.Instance.gameState.phase == GameState.Phase.CountDown )
		{
			// During countdown the revs follow the throttle, rising about 15 times faster than
			// they fall, in gear 0.
			m_fMotorStartRatio = Mathf.Lerp( m_fMotorStartRatio, m_ThrottleAxis, Time.deltaTime * (m_ThrottleAxis >= m_fMotorStartRatio ? 15.0f : 1.0f) );
			ApplyPitchAndVolumeToMotorSounds( 0, m_fMotorStartRatio, m_fMotorStartRatio );			
		}
        else if( m_car.isJumping )
		{
			// In the air the current gear is kept and revs ease toward the throttle, rising twice
			// as fast as they fall.
			m_fMotorStartRatio = Mathf.Lerp( m_fMotorStartRatio, m_ThrottleAxis, Time.deltaTime * (m_ThrottleAxis >= m_fMotorStartRatio ? 2.0f : 1.0f) );
			ApplyPitchAndVolumeToMotorSounds( m_fCurrentGear, m_fMotorStartRatio, m_fMotorStartRatio );
		}
		else if( m_fSpeedArray != null )
		{
			float curGear = 0.0f;
			float ratio   = 0.0f;
			float throttle = 0.0f;
			
			if( fCarSpeed > 0.0f )
			{
				bool bBoosting = m_car.isBoosting;
				int nSpeedCount = m_fSpeedArray.Length;
				
				// While boosting, the last threshold counts as a gear too; otherwise the top gear
				// index is one lower.
				int nMaxIdx = bBoosting ? nSpeedCount - 1 : nSpeedCount - 2;

				if( m_fSoundSpeed < m_fSpeedArray[0] )
				{
					curGear = 0.0f;
					ratio = Mathf.Clamp01( m_fSoundSpeed / m_fSpeedArray[0] );
                    // Below the first threshold, throttle fills half of the remaining range:
                    // threshold 10, speed 4 and full throttle give 0.4 + 0.6 × 0.5 = 0.7, then
                    // eased.
                    ratio += (1.0f - ratio) * Mathf.Clamp01(m_ThrottleAxis) * 0.5f;
					
					m_fMotorStartRatio = Mathf.Lerp( m_fMotorStartRatio, ratio, Time.deltaTime * ( ratio > m_fMotorStartRatio ? 15.0f : 1.0f ) );
					
					ratio = m_fMotorStartRatio;
				}
				else
				{
					// Finds the first threshold at or above the sound speed: with thresholds 10,
					// 30, 50, 70, 100 and not boosting, speed 40 gives gear 2 and an InverseLerp
					// of 0.5 between 30 and 50.
					for( int i = 1 ; i < nMaxIdx ; ++i )
					{
						if( m_fSoundSpeed <= m_fSpeedArray[ i ] )
						{
							curGear = i;
							ratio   = MathUtils.Hermite( 0, 1.0f, Mathf.InverseLerp( m_fSpeedArray[ i - 1], m_fSpeedArray[i], m_fSoundSpeed ) );
							
							break;
						}
					}
				}

				// Above the last threshold the loop can reach, the top gear is used with a ratio
				// that approaches 1 along an exponential curve.
				float spdStart = m_fSpeedArray[ nMaxIdx - 1 ];
				if( m_fSoundSpeed > spdStart )
				{
					float spdDif = m_fSoundSpeed - spdStart;
					float bnMaxDif = maxBoostSpeed - spdStart;
					
					float dif = 5.0f * spdDif / bnMaxDif;
					
					curGear = nMaxIdx;
					// Not boosting with thresholds 10, 30, 50, 70, 100 and MaxBoostSpeed 100:
					// speed 60 gives dif 5 × 10 / 50 = 1 and ratio 1 - e^-1 ≈ 0.63.
					ratio = 1.0f - Mathf.Exp( - dif );
				}
				
				m_fMotorStartRatio = ratio;
				throttle = m_ThrottleAxis;
			}
			else
			{
				curGear = 0.0f;
				// At zero or reverse speed: speed -5 gives ratio 0.5. Negating the throttle turns
				// reverse input into positive load, e.g. -1 becomes 0.25.
				ratio = Mathf.Clamp01( fCarSpeed / minReverseSpeed );
                ratio += (1.0f - ratio) * Mathf.Clamp01(m_ThrottleAxis) * 0.5f;
				
				throttle = -m_ThrottleAxis * 0.25f;
				
				m_fMotorStartRatio = 0.0f;
			}
			
			// A gear change is registered only when none is in progress: it plays the gear clip at
			// 0.4 going up or 0.2 going down, with pitch between 0.9 and 1.1.
			if( curGear != m_fCurrentGear && m_fGearChangeTime == 0.0f )
			{
				m_fGearChangeTime = Time.time;
				
				float vol = curGear > m_fCurrentGear ? 0.4f : 0.2f;

                PlayOneShotSFX(CLIP.GEARS, vol, Random.Range(0.9f, 1.1f));
				
				m_fCurrentGear = curGear;
			}
			else if( m_fGearChangeTime != 0.0f )
			{
				// For 0.4 s after a change, further gear differences are not adopted into
				// m_fCurrentGear; after that the timer clears.
				float timeLapse = Time.time - m_fGearChangeTime;
				
				if( timeLapse < 0.0f )
				{
					curGear = 0.0f;
					ratio = 0.0f;
				}
				else if( timeLapse > 0.4f )
				{
					m_fGearChangeTime = 0.0f;
				}
			}
			
			ApplyPitchAndVolumeToMotorSounds( curGear, ratio, throttle );
		}

    }

    /// <summary>
    /// Sets pitch and volume of the three motor sources from gear, rev ratio and throttle. A
    /// negative gear mutes them and resets their pitch to 1.
    /// </summary>
    private void ApplyPitchAndVolumeToMotorSounds(float fGear, float fRatio, float fThrottle)
	{
		if (fGear < 0)
		{
			// mute all motor sounds
			int nBeginSound = (int)CAR_SOUND.MOTOR_LOW;
            int nEndSound = (int)CAR_SOUND.MOTOR_COM;
			for (int i = nBeginSound; i <= nEndSound; i++)
			{
                AudioSource theSound = m_SoundArray[i];
                theSound.pitch = 1.0f;
                theSound.volume = 0.0f;
			}
		}
		else
		{
			// Higher gears never fall to the bottom of the range: gear 3 with ratio 0.5 becomes
			// Lerp(0.24, 1, 0.5) = 0.62.
			fRatio = Mathf.Lerp( fGear * 0.08f, 1.0f, fRatio );
			
			// Throttle of 0.5 or more keeps the full ratio, while no throttle keeps 30%, so 0.62
			// drops to about 0.19.
			float fCurRatio = fRatio * ( 0.3f + 0.7f * Mathf.Clamp01( fThrottle * 2.0f ) );
			
			// The pitch range shifts up with each gear by the per-gear amounts in the car's sound
			// data.
			float fGearAddedDownPitch = fGear * m_CarSoundData.fAddedPitchMin;
			float fGearAddedMaxPitch  = fGear * m_CarSoundData.fAddedPitchMax;
			
			float fMinPitch = m_CarSoundData.fPitchBaseMin + fGearAddedDownPitch;
			float fMaxPitch = m_CarSoundData.fPitchBaseMax + fGearAddedMaxPitch;

            float fBasePitch = Mathf.Lerp(fMinPitch, fMaxPitch, fCurRatio);

			// Volume scale stays between 0.9025 at idle with no throttle and 1.0 at full ratio
			// with full throttle.
			float fCurVolRatio = Mathf.Lerp( 0.95f, 1.0f, fCurRatio ) * 0.95f + 0.05f * Mathf.Clamp01( fThrottle );
			float fVolume = 1.0f;
				
			int nBeginSound = (int)CAR_SOUND.MOTOR_LOW;
            int nEndSound = (int)CAR_SOUND.MOTOR_COM;

            float vol1 = 0.2f;
            float vol2 = 0.5f;

            float fVolRatio = fCurRatio;

			for (int i = nBeginSound; i <= nEndSound; i++)
			{
                AudioSource theSound = m_SoundArray[i];

				// The initial vol1, vol2 and fVolRatio are replaced for every source. Medium and
				// high add 0.1 per gear, and Lerp clamps that at 1.
				switch( i )
				{
				default:
				case (int)CAR_SOUND.MOTOR_LOW:
					vol1 = m_CarSoundData.fVolumeRatioLow1;
					vol2 = m_CarSoundData.fVolumeRatioLow2;
					fVolRatio = fCurRatio;
					break;
				case (int)CAR_SOUND.MOTOR_MED:
					vol1 = m_CarSoundData.fVolumeRatioMid1;  
					vol2 = m_CarSoundData.fVolumeRatioMid2;
					fVolRatio = fCurRatio + fGear * 0.1f;
					break;
				case (int)CAR_SOUND.MOTOR_COM:
					vol1 = m_CarSoundData.fVolumeRatioHigh1;
					vol2 = m_CarSoundData.fVolumeRatioHigh2;
					fVolRatio = fCurRatio + fGear * 0.1f;
					// The high source gets its own pitch of 1 to 1.5; it is last in the loop, so
					// this override does not reach the other two.
					fBasePitch = Mathf.Lerp( 1.0f, 1.5f, fCurRatio );
					break;
				}

				fVolume = Mathf.Lerp( vol1, vol2, fVolRatio );

				theSound.pitch = fBasePitch;
				theSound.volume = m_CarSoundData.fMainVolume * fCurVolRatio * fVolume;
			}
		}
	}

    void UpdateLights()
    {
		// Display lights
        if (GameSingleton.Instance.pathAdapter.NeedLights)
        {
            // Headlights follow the path's NeedLights flag each frame.
            leftLight.enabled = true;
            rightLight.enabled = true;
        }
        else
        {
            leftLight.enabled = false;
            rightLight.enabled = false;
        }
		
		// Breaking lights
		if( brakeLights != null )
		{
			// Reads the car controller's throttle, not m_ThrottleAxis; braking enables the second
			// brake light and enlarges the brake renderers to 1.5.
			if( m_car.CarControl.ThrottleAxis < 0 )
			{
                if (!m_bIsAlreadyBreak)
                {
                    m_rBreakLight2.renderer.enabled = true;
                    for (int i = 0; i < m_breakRenderer.Length; ++i )
                    {
                        m_breakRenderer[i].renderer.enabled = true;
                        m_breakRenderer[i].localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    }
                    m_bIsAlreadySpeed = false;
                }
                m_bIsAlreadyBreak = true;
			}
			else
			{
                if (!m_bIsAlreadySpeed)
                {
                    // When not braking, the brake renderers stay visible but shrink to 0.5, and
                    // the second light is hidden.
                    m_rBreakLight2.renderer.enabled = false;
                    for (int i = 0; i < m_breakRenderer.Length; ++i)
                    {
                        m_breakRenderer[i].renderer.enabled = true;
                        m_breakRenderer[i].localScale = new Vector3(0.5f, 0.5f, 0.5f);  
                    }
                    m_bIsAlreadyBreak = false;
                }
                m_bIsAlreadySpeed = true;
            }
		}
    }

    void UpdateSmokes()
    {
        // smoke has only effect on particles
        if( driftSmokeParticles )
        {
            // manually pointing to velocity vector, since doing it in builtin system works just like rigidbody synchronisation.

            if (m_car.kinematicVelocitySqrMagnitude > 1.0f)
            {
                // Only above a speed of 1, so the emitter keeps its last facing when the car is
                // nearly still.
                driftSmokeParticles.transform.rotation = Quaternion.LookRotation(m_car.kinematicVelocity) * m_qInitialRotation;
            }

            GameConfig gameConfig = GameSingleton.Instance.config;

            // change color of smoke material and emit particles according to current drift angle
            if (Mathf.Abs(m_car.driftVelAngle) > 7.0f)
            {
                // Smoke intensity builds with drift duration up to the config's max time, then is
                // scaled by the drift amount within its band.
                float ratio = Mathf.Clamp01( (m_car.driftDuration / gameConfig.driftSmokeMaxTime) );

                if (m_smokeMaterial.HasProperty("_TintColor"))
                {
                    if (m_car.FakeDriftAmount < gameConfig.driftSmokeAmountThreshold)
                    {
                        ratio *= m_car.FakeDriftAmount / gameConfig.driftSmokeAmountThreshold;
                        m_smokeMaterial.SetColor("_TintColor", Color.Lerp(driftSmokeMinColor, driftSmokeMedColor, ratio));
						m_car.isSmoking = false;
                    }
                    else
                    {
                        // With a threshold of 0.5, amount 0.75 and duration ratio 1, ratio becomes
                        // 0.5, halfway from Med to Max tint; crossing the threshold also sets
                        // isSmoking.
                        ratio *= ( m_car.FakeDriftAmount - gameConfig.driftSmokeAmountThreshold ) / ( 1.0f - gameConfig.driftSmokeAmountThreshold );
                        m_smokeMaterial.SetColor("_TintColor", Color.Lerp(driftSmokeMedColor, driftSmokeMaxColor, ratio));
						m_car.isSmoking = true;
                    }

                    // emit only if grounded
                    driftSmokeParticles.emit = m_car.isGrounded;
                }
                else
                {
                    // Without a _TintColor property the smoke cannot be tinted, so it is logged
                    // and emission stops.
                    Debug.LogError("Incompatible shader on smoke particles!!");
					m_car.isSmoking = false;
                    driftSmokeParticles.emit = false;
                }
            }
            else
            {
				m_car.isSmoking = false;
                if( m_smokeMaterial.HasProperty("_TintColor") )
				{
					// Resets to the faintest tint so the next drift starts light.
					m_smokeMaterial.SetColor("_TintColor", driftSmokeMinColor); // reset color
				}
                driftSmokeParticles.emit = false;
            }
        }	
    }
	
    /**
	 * emit sparks according to collision positions
     */
    void UpdateSparks()
    {
        // Reset each frame, so friction holds only while contacts keep producing sparks.
        m_bIsCarInFriction = false;
        if (m_car.bUsedInCutScene)
        {
            if (m_sparks && m_sparks.sparksEmitter != null)
            {
                // In cutscenes existing sparks are cleared immediately instead of dying out.
                m_sparks.sparksEmitter.ClearParticles();
            }
            return;
        }

        // don't need to emit if we are in not air
        bool bNeedUpdate = ((m_car.isGrounded) && (m_car.speed > 10.0f));


        // Sparks need the car to be grounded and faster than 10.
        if( m_sparks && m_car.contacts != null && bNeedUpdate )
		{
            NeverEndingPath pathAdapter = GameSingleton.Instance.pathAdapter;

            // Wall contacts spark only in tunnels or on sliding walls; otherwise the method
            // returns and friction stays false.
            bool valid = (
                            m_car.CollidingWallsCount <= 0 ||
                            pathAdapter.IsInsideTunnel ||
                            pathAdapter.WallType == WallMaterial.Slide
                         );
            if (!valid)
                return;

			foreach(ContactPoint contact in m_car.contacts)
			{
				// Strength grows with speed from 10 to 70: speed 40 gives 0.5.
				m_sparks.EmitSparks( contact.point, Vector3.zero, Mathf.InverseLerp( 10.0f, 70.0f, m_car.speed ) );
			}
            m_bIsCarInFriction = (m_car.CollidingWallsCount >= 1);
        }
    }

    void UpdateTrails( TrailRenderer[] trails, float maxAlpha )
    {
        if (trails.Length > 0)
        {
            // An empty array is skipped. The first trail's shared tint is the base color, and only
            // its alpha is replaced before writing to each trail's own material.
            Material mt = trails[0].sharedMaterial;
            if (mt != null && mt.HasProperty("_TintColor"))
            {
                Color col = mt.GetColor("_TintColor");

                // The ratio uses squared speeds, so it is not linear in speed: 72.5 gives (5256.25
                // - 4225) / 2175 ≈ 0.47, an alpha of about 0.38 with maxLightAlpha 0.8.
                float ratio = Mathf.InverseLerp(speedThreshold * speedThreshold, maxSpeed * maxSpeed, m_car.kinematicVelocitySqrMagnitude);

                col.a = Mathf.Lerp(0.0f, maxAlpha, ratio);

                foreach (TrailRenderer tr in trails)
                {
                    tr.enabled = trailEnabled;
                    tr.material.SetColor("_TintColor", col);
                }
            }
        }
    }
	
    /// <summary>
    /// Places the soft and hard shadow quads where a ray along the main light hits the road, fading
    /// and scaling them with height.
    /// </summary>
    void UpdateShadows()
    {
        Vector3 lightDir = GameSingleton.Instance.gameState.MainLight.transform.forward;
        Vector3 lightRayOrigin = m_car.VisualRoot.position - lightDir;

        Vector3 pos = Vector3.zero;
        Vector3 normal = Vector3.up;
        float distanceToGround = 0.0f;

        RaycastHit hit;
        int layerMask = 1 << LayerMask.NameToLayer("Road");
        // The ray starts one unit back along the light from the car and checks only the Road layer
        // within 50 units. On a miss, position stays at the origin, normal up and distance 0.
        if (Physics.Raycast(lightRayOrigin, lightDir, out hit, 50.0f, layerMask))
        {
            // Lifting by 0.02 keeps the shadow just above the road surface.
            pos = hit.point + Vector3.up * 0.02f;
            normal = hit.normal;
            distanceToGround = hit.distance;
        }

        // Tilts the shadow onto the ground normal, then turns it to the car's forward projected on
        // the horizontal plane.
        Quaternion rot = Quaternion.FromToRotation(Vector3.up, normal);
        Vector3 forward = m_car.VisualRoot.forward;
        forward.y = 0.0f;
        rot *= Quaternion.FromToRotation(Vector3.forward, forward);

        // Disabling shadow when in tunnel mode, because it's distorting the shadow.
        if (GameSingleton.Instance.pathAdapter.IsInsideTunnel)
        {
            if (m_bIsOutOfTunnel)
            {
                if( m_softShadowObj != null )
                    m_softShadowObj.renderer.enabled = false;
                m_bIsOutOfTunnel = false;
            }
            m_bIsInsideTunnel = true;
        }
        else
        {
            if (m_bIsInsideTunnel)
            {
                if( m_softShadowObj != null )
                    m_softShadowObj.renderer.enabled = true;
                m_bIsInsideTunnel = false;
            }
            m_bIsOutOfTunnel = true;
        }

        // soft shadow
        if( m_softShadowObj != null )
        {
            // Offsets the soft shadow by half the light direction's component along the ground
            // plane.
            Vector3 shift = (lightDir - normal * Vector3.Dot(lightDir, normal)) * 0.5f;
            float maxShadowAlpha = 0.8f;
            // Alpha is 0.8 at distance 1 or less, 0.4 at 4.5 and 0 from 8, while the scale grows
            // from 2.5 to 5.5 over the same range (4.0 at 4.5).
            m_softShadowObj.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, Mathf.InverseLerp(8.0f, 1.0f, distanceToGround) * maxShadowAlpha);
            m_softShadowObj.transform.position = pos + shift;
            m_softShadowObj.transform.rotation = rot;
            m_softShadowObj.transform.localScale = Vector3.one * (2.5f + Mathf.InverseLerp(1.0f, 8.0f, distanceToGround) * 3);
        }

        // hard shadow
        if( m_hardShadowObj != null )
        {
            float maxShadowAlpha = 0.9f;
            // The hard shadow is darker and only near the ground: alpha 0.9 at distance 1, 0.45 at
            // 1.5, gone from 2.
            m_hardShadowObj.renderer.material.color = new Color(0.5f, 0.5f, 0.5f, Mathf.InverseLerp(2.0f, 1.0f, distanceToGround) * maxShadowAlpha);
            m_hardShadowObj.transform.position = pos;
            m_hardShadowObj.transform.rotation = rot;
        }
	}

	
	/// <summary>
	/// Maps an impact type to its collision clip through PlaySFX, which is skipped while the SFX
	/// source is busy.
	/// </summary>
	public void OnCollision( ShockType nType, Vector3 contactForceSum )
	{
		switch( nType )
		{
		case ShockType.None:
			break;
		case ShockType.Car:

            PlaySFX(CLIP.COL_CAR);
			break;
		case ShockType.Obstacle:
            PlaySFX(CLIP.COL_OBS);
			break;
		case ShockType.Tunnel:
	
            PlaySFX(CLIP.COL_TUN);
			break;
		case ShockType.Wall:
            // Plays only when the car touches exactly one wall.
            if (m_car.CollidingWallsCount == 1)
                PlaySFX(CLIP.COL_WAL);
			break;
		}
	}

    public void PlayOneShotSFX(CLIP clip)
    {
        PlayOneShotSFX(clip, 1.0f);
    }
    public void PlayOneShotSFX(CLIP clip, float fVolume)
    {
        PlayOneShotSFX(clip, fVolume, 1.0f);
    }
    /// <summary>
    /// One-shots overlap whatever the SFX source is playing, but the pitch and volume set here are
    /// on that shared source and so also affect the sound already playing.
    /// </summary>
    public void PlayOneShotSFX(CLIP clip, float fVolume, float fPitch)
    {
        AudioSource snd = m_SoundArray[(int)CAR_SOUND.SFX];
        if (snd != null)
        {
            snd.pitch = fPitch;
            snd.volume = fVolume;
            snd.PlayOneShot(m_ClipArray[(int)clip]);
        }
    }

    public void PlaySFX(CLIP clip)
    {
        PlaySFX(clip, false);
    }
    public void PlaySFX(CLIP clip, bool bLoop)
    {
        PlaySFX(clip, bLoop, false);
    }
    public void PlaySFX(CLIP clip, bool bLoop, bool bStop)
    { 
        PlaySFX(clip, bLoop, bStop, 1.0f);
    }
    public void PlaySFX(CLIP clip, bool bLoop, bool bStop, float fVolume)
    {
        PlaySFX(clip, bLoop, bStop, fVolume, 1.0f);
    }
    /// <summary>
    /// The clip index comes from the CLIP value, and every overload ends here with defaults of no
    /// loop, no stop and unit volume and pitch.
    /// </summary>
    public void PlaySFX(CLIP clip, bool bLoop, bool bStop, float fVolume, float fPitch)
    {
        AudioSource snd = m_SoundArray[(int)CAR_SOUND.SFX];
        if (snd != null)
        {
            // A busy source ignores new requests unless bStop is true, which cuts the current clip
            // first.
            if (!snd.isPlaying || bStop)
            {
                if (bStop)
                {
                    snd.Stop();
                }
                
                snd.clip = m_ClipArray[(int)clip];
                snd.loop = bLoop;
                snd.pitch = fPitch;
                snd.volume = fVolume;
                snd.Play();
            }
        }
    }

    /// <summary>
    /// Sets the _Color alpha of the given material. In lerp mode it ends at 1 or 0 within the same
    /// call, depending on direction; otherwise nAlphaValue is used as the alpha directly.
    /// </summary>
    public void SetAlpha(Material mat, bool bIsLerping, bool bLerpPositive, int nAlphaValue)
    {
        Color col = mat.GetColor("_Color");
        if (bIsLerping)
        {
            if (bLerpPositive)
            {
                while (col.a < 0.9f)
                {
                    col.a = Mathf.Lerp(col.a, 1.0f, Time.deltaTime * 5.0f);
                }
                col.a = 1.0f;
            }
            else
            {
                while (col.a > 0.1f)
                {
                    col.a = Mathf.Lerp(col.a, 0.0f, Time.deltaTime * 5.0f);
                }
                col.a = 0.0f;
            }       
        }
        else
            col.a = nAlphaValue;

        mat.SetColor("_Color", col);
    }
}
