/*
 * Runs one race from setup to results. Start chains coroutines and awaits each in turn: they build
 * the HUD, tracks, path services, camera, decor, road, player, traffic, finish line and AI
 * opponents, then run the countdown, the per-frame racing loop and the end-of-race scoring.
 * Per-car race state lives in parallel arrays (Ranking, Arrived, ArrivalOrder, ArrivalRaceTime),
 * where slot 0 is the local player and later slots are AIs or network opponents; the racing loop
 * and Racing_OnFinishLine fill them, and the scoring and goal checks read them. In multiplayer
 * mode it uses a NetTimer, exchanges car data and readiness messages, shows other players as ghost
 * cars and lets the server close the race when the first car arrives. Crash cutscenes rewind the
 * player's rigidbody, wait for the replayed hit in slow motion and then respawn the car.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Crazy Cars/Core/Game State")]
public class GameState : MonoBehaviour
{
    /// <summary>
    /// Stages of a race. Start's coroutines set phase to Initialization, CountDown, Racing and
    /// EndOfRace in that order, and the racing loop, Crash and the disconnection handler read it to
    /// decide whether to keep working.
    /// </summary>
    public enum Phase : int
    {
        None,
        Initialization,
        CountDown,
        Racing,
        EndOfRace
	}

	/// <summary>
	/// These values double as the upgrade index passed to UpgradeEquiped and compared in
	/// ChangesInPlayerStats, so their numbers must stay 0 to 3 in this order.
	/// </summary>
	private enum Upgrades : int
	{
		BULL = 0,
		RIMS = 1,
		SPOILER = 2,
		TURBO = 3
	}
	/// <summary>
	/// Seconds for each white fade-out and fade-in around a crash respawn; both fades run with the
	/// time scale at zero.
	/// </summary>
	private const float m_fRespawnFadeDuration = 0.25f;

	public GameState.Phase phase;

	/// <summary>
	/// Race configuration picked in Init from the context. It supplies tracks, difficulty, level,
	/// infringement threshold, star goals and bounties, and the traffic factor, and it stays null
	/// until Init sets it.
	/// </summary>
	private RaceConfig		m_race;

	/// <summary>
	/// Index of the last track in the chain. Init sets it before InitPathServices copies it to the
	/// path adapter and InitFinishLine looks up that track's finish point.
	/// </summary>
	private int				m_nEndTrackIndex;
	/// <summary>
	/// Finish position counted in control points across all chained tracks. InitPathServices
	/// computes it, InitFinishLine places the finish line from it and Racing derives RaceLength
	/// from it.
	/// </summary>
	private int				m_nEndControlPointIndex;

	/// <summary>
	/// Backing field for isPoliceCalled; write it through the property so the HUD gyro follows each
	/// change.
	/// </summary>
	private bool			m_bIsPoliceCalled	= false;

	public Environment		environment;

	public Hud				hud;

	/// <summary>
	/// Crash sets this while a crash cutscene runs and the cutscene clears it near its end, so a
	/// second collision during the cutscene starts no other cutscene.
	/// </summary>
	private bool			m_isPlayerExploding	= false;
	
	private Light			m_MainLight;

	////////////////////
	// VISUALS

	private GameObject		m_CameraObj;

	/// <summary>
	/// Camera components fetched from the instantiated camera prefab in InitCamera. Both carry a
	/// cutscene flag, and the countdown and crash code always set the two together to take control
	/// from, or give it back to, the follow logic.
	/// </summary>
	private CZCamera        m_CZCamera;
	private CamSmoothFollow m_CameraSmooth;

    // Cutscene Variables
    GameObject              m_CutsceneMass;
    /// <summary>
    /// Real-time seconds of the crash cutscene before the fade-out; when a replayed hit is
    /// detected, the remaining time is cut back but never below one second.
    /// </summary>
    public float            m_fCutSceneDuration = 2.5f;

	////////////////////
	// TIMER

	public Timer	timer
	{
		// Added in Awake, so it exists before Start runs; it is a NetTimer in multiplayer mode and
		// a plain Timer otherwise.
		private set;
		get;
	}

	public int CountDown
	{
		// Seconds left in the countdown shown on the HUD; Start sets it to 3 and DoCountDown
		// lowers it to 0.
		private set;
		get;
	}

	////////////////////
	// OBJECTS

	public Light MainLight
	{
		get { return m_MainLight; }
	}

	public GameObject playerObj
	{
		// Created by InitPlayer. Most later setup steps, the countdown camera and the racing loop
		// dereference it, so it must exist before they run.
		private set;
		get;
	}

	public lwCar_Stats playerStats
	{
		private set;
		get;
	}

	public AIBrain[] AIs
	{
		// Stays null in multiplayer mode, where InitAIs never runs; otherwise AIs[i] belongs to
		// slot i + 1 of the per-car arrays.
		private set;
		get;
	}

	//////////////////////
	// CONCURRENT INFOS

	public IList<int> Ranking
	{
		// Position of each car, 1 for the leader, indexed by car slot with the player at 0. It is
		// backed by an int array, so its Count is fixed at the car count.
		private set;
		get;
	}

	public bool[] Arrived
	{
		// Per-slot flag that Racing_OnFinishLine sets once per car; arrived cars are left out of
		// the distance ranking.
		private set;
		get;
	}

	public float[] ArrivalRaceTime
	{
		// Indexed by finishing position, not by car: entry k holds the time of the (k+1)-th car
		// over the line, so the player's time is ArrivalRaceTime[Ranking[0] - 1].
		private set;
		get;
	}

	public int[] ArrivalOrder
	{
		// Entry k holds the slot of the (k+1)-th finisher; entries not yet filled stay at -1.
		private set;
		get;
	}

	/// <summary>
	/// Number of finishers recorded so far. It is both the next free index into ArrivalOrder and
	/// ArrivalRaceTime and, after the increment, the position given to that finisher.
	/// </summary>
	private int m_nArrivedCount;

	/// <summary>
	/// Race length in the same units as the player's Position.z and the AIs' GlobalPathIndex.
	/// DoCountDown sets it to 10 and Racing recomputes it from the finish control point.
	/// </summary>
	private float m_fRaceLength;
	public float RaceLength { get { return m_fRaceLength; } }

	/// <summary>
	/// Look-ahead distance for Racing_CalculateAIRatio: an AI between the player's position and
	/// this far ahead turns on the player's stick raycast.
	/// </summary>
	private float m_fStickRayDisanceTest = 5f;

	// Careers related
	public bool isPoliceCalled
	{
		get { return m_bIsPoliceCalled; }
		set
		{
			// Only a real change reaches the HUD, so assigning true again on every frame does not
			// call ShowGyro again.
			if (m_bIsPoliceCalled != value)
			{
				m_bIsPoliceCalled = value;
				hud.ShowGyro(value);
			}
		}
	}

	///////////////////////
	// COROUTINES

	private void Awake()
	{
        // Awake picks the timer type before Start can use it. It also builds a free, gravity-less
        // rigidbody that CrashCutScenePhysX attaches to a Joint on the other car.
        if(GameSingleton.Instance.context.raceMode == RaceMode.Multi)
        {
            timer = gameObject.AddComponent<NetTimer>();
        }
        else
        {
		    timer = gameObject.AddComponent<Timer>();
        }

        // This object is moved and linked to a joint only while the two-body crash cutscene runs
        // against an object that has a Joint; afterwards it is reset to the origin with zero
        // velocity.
        m_CutsceneMass = new GameObject("CutSceneMass");
        Rigidbody cutSceneRigidBody = m_CutsceneMass.AddComponent<Rigidbody>();
        cutSceneRigidBody.angularDrag = 0.0f;
        cutSceneRigidBody.angularVelocity = Vector3.zero;
        cutSceneRigidBody.drag = 0.0f;
        cutSceneRigidBody.velocity = Vector3.zero;
        cutSceneRigidBody.useGravity = false;
	}

    /// <summary>
    /// Each stage is awaited, so the order is fixed: car data out (multiplayer), Init, material
    /// preload, loading screen removal, peer sync (multiplayer), then countdown, racing and
    /// results. DoCountDown reads playerObj, Ranking and the HUD, so it only runs after Init has
    /// filled them.
    /// </summary>
    private IEnumerator Start()
    {
        // Send cars data to other players
        if(GameSingleton.Instance.context.raceMode == RaceMode.Multi)
        {
            yield return StartCoroutine(SendCarInfos());
        }

        // Initialize game
        yield return StartCoroutine(Init());

        // Preload all textures
        yield return StartCoroutine(PreloadAllTextures());

        // Stop loading
		if (GameSingleton.Instance.loading != null)
		{
			GameSingleton.Instance.loading.StopLoading();
			// Gives the loading screen 1.5 seconds after StopLoading before the peer sync and
			// countdown begin; this wait is skipped when there is no loading object.
			yield return new WaitForSeconds(1.5f);
		}
	
        if(GameSingleton.Instance.context.raceMode == RaceMode.Multi)
        {
            yield return StartCoroutine(WaitOtherPlayer());
        }

        // Run current race
        CountDown = 3;
		yield return StartCoroutine(DoCountDown());
        yield return StartCoroutine(Racing());
        yield return StartCoroutine(EndOfRace());
    }

    /// <summary>
    /// Singleton references to this scene's services are cleared only while a level is loading, so
    /// in other cases they stay set; the component's own references are always dropped.
    /// </summary>
    private void OnDestroy()
    {
        if (Application.isLoadingLevel)
        {
            GameSingleton singleton = GameSingleton.Instance;
            singleton.trafficManager = null;
            singleton.pathAdapter = null;
            singleton.dynamicRoad = null;
            singleton.gameState = null;
        }
		hud = null;

        m_MainLight = null;
        m_CameraObj = null;
        m_CameraSmooth = null;
        m_CZCamera = null;

		playerObj = null;
		playerStats = null;

		AIs = null;
		Ranking = null;
    }

    /// <summary>
    /// Sends the local car id, color, sticker and four upgrade values to the other players in one
    /// message. The upgrade arguments go in turbo, spoiler, bull, rims order, which differs from
    /// the enum order. Without a NetRcpMsg nothing is sent, and the coroutine still waits one
    /// frame.
    /// </summary>
    private IEnumerator SendCarInfos()
    {
        GameContext context = GameSingleton.Instance.context;
        NetRcpMsg msg = context.netRcpMsg;
        if(msg != null)
        {
            msg.SendRcpMsgCarInfos(context.nNetPlayerId,
                context.selectedCar,
                context.GetCurrentCarColorId(),
                context.GetCurrentCarStickerId(),
                context.UpgradeEquiped(context.selectedCar, (int)Upgrades.TURBO),
                context.UpgradeEquiped(context.selectedCar, (int)Upgrades.SPOILER),
                context.UpgradeEquiped(context.selectedCar, (int)Upgrades.BULL),
                context.UpgradeEquiped(context.selectedCar, (int)Upgrades.RIMS)
                );
        }

        yield return null;
    }

    /// <summary>
    /// Gathers the materials of every loaded Renderer, including ones outside the scene, into one
    /// set keyed by name. It assigns them all to a temporary plane, keeps the plane for one frame
    /// and then destroys it.
    /// </summary>
    private IEnumerator PreloadAllTextures()
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);

        Dictionary<string, Material> materialList = new Dictionary<string, Material>(100); // eviter un resizing avec initialisation
        Renderer[] AllRenderers = (Renderer[])Resources.FindObjectsOfTypeAll(typeof(Renderer));
        foreach (Renderer rd in AllRenderers)
        {
            Material[] materials = rd.sharedMaterials;
            if(materials != null)
            {
                foreach (Material mat in materials)
                {
                    if(mat != null)
                    {
                        Material tmp = null;
                        materialList.TryGetValue(mat.name, out tmp);
                        // TryGetValue leaves tmp null for an unseen name, so a name already stored
                        // keeps its first material; two different materials with the same name
                        // count once.
                        if(tmp == null)
                        {
                            materialList.Add(mat.name, mat);
                        }
                    }
                }
            }
        }

        Material[] tmpMaterialArray = new Material[materialList.Count];
        materialList.Values.CopyTo(tmpMaterialArray, 0);
        go.renderer.sharedMaterials = tmpMaterialArray;

        yield return null;

        Destroy(go);
    }

    /// <summary>
    /// Builds the race scene in dependency order and yields between heavy steps. The HUD comes
    /// first, then race config and tracks, lights, path services (which fix the finish indices),
    /// camera, decors, dynamic road and skidmarks, then the player, traffic, finish line, per-car
    /// arrays and AIs. Later steps read singleton fields that earlier ones set, such as
    /// dynamicRoad, pathAdapter and trafficManager. Audio volume is held at 0 during setup and
    /// restored to 1 at the end.
    /// </summary>
    private IEnumerator Init()
    {
		phase = GameState.Phase.Initialization;

		GameSingleton singleton = GameSingleton.Instance;
		// Registered at once, so objects created during setup can reach this instance through the
		// singleton.
		singleton.gameState = this;
        AssetHolder assetHolder = AssetHolder.get();

        ////////////////////
        // PART 1

        GameContext context = singleton.context;
		context.SetVolumeRatio(0);

        InitHUD();

		yield return null;

        ////////////////////
        // PART 2

        m_race = null;
        TrackConfig[] trackConfigs = null;
		// A selected race of -1 uses the TrackConfig objects already present in the scene with
		// free-run config 0. It is only allowed in the editor; in a build the coroutine ends here
		// with nothing else set up.
		if (context.selectedRace == -1)
		{
            if (!Application.isEditor)
            {
                yield break;
            }
			m_race = assetHolder.GetFreeRunConfig(0);
			trackConfigs = (TrackConfig[])FindObjectsOfType(typeof(TrackConfig));
		}
		else
		{
			switch (context.raceMode)
			{
			// Career takes the race from the current cup by race index; FreeRun and Multi both
			// read the free-run list by selectedRace.
			case RaceMode.Career:
                CupConfig cup = assetHolder.GetCupConfig(context.cupIdx);
                m_race = cup.m_Races[context.cupRaceIdx];
                break;

            case RaceMode.FreeRun:
                m_race = assetHolder.GetFreeRunConfig(context.selectedRace);
				break;

			case RaceMode.Multi:
				m_race = assetHolder.GetFreeRunConfig(context.selectedRace);
				break;
			}
		}

        bool bNeedDecorInstantiation = false;
        // Tracks found in the scene are used as they are. Otherwise one TrackConfig prefab is
        // instantiated per TrackID of the race, and only in that case are their decor objects
        // instantiated too.
        if (trackConfigs == null || trackConfigs.Length == 0)
        {
            TrackID[] nTrackIDs = m_race.tracks;
            trackConfigs = new TrackConfig[nTrackIDs.Length];
            for(int i = 0; i < nTrackIDs.Length; ++i)
            {
                GameObject go = (GameObject)Instantiate(assetHolder.GetTrackConfig(nTrackIDs[i]));
                trackConfigs[i] = go.GetComponent<TrackConfig>();
            }
            bNeedDecorInstantiation = true;
        }

		// Must be set before InitPathServices, which copies it into the path adapter.
		m_nEndTrackIndex = trackConfigs.Length - 1;

		// The first track decides the environment, which drives the ambience; the same track also
		// sets the lighting, camera effects and render settings for the whole race.
		environment = trackConfigs[0].environment;
		
		///////////////////////
		// LIGHTS

        InitLightAndShadows(trackConfigs[0]);

        //////////////
        // ROAD
        InitPathServices(trackConfigs);

		yield return null;

		///////////////
		// CAMERA

        InitCamera(trackConfigs[0]);
		
		///////////////
		// VISUALS

		yield return null;

        // Decor is set up for every track in the chain, not only the first.
        foreach(TrackConfig trackConfig in trackConfigs)
        {
            InitDecors(trackConfig, bNeedDecorInstantiation);
        }

        yield return null;

        InitDynamicRoad();

        yield return null;

        InitSkidmarks();

        // Multiplayer setup waits here, one frame at a time and with no time limit, until every
        // other player's car data has arrived, because InitPlayer builds their ghost cars from it.
        if (context.raceMode == RaceMode.Multi)
        {
            while (!context.AreAllCarInfosReceived())
            {
                yield return null;
            }
        }


		///////////////
		// PLAYER

        lwCar_Gameplay playerCar = InitPlayer(singleton.dynamicRoad);

		////////////////////
		// TRAFFIC MANAGER

		InitTrafficManager(playerCar);

		////////////////////
		// FINISH LINE

		InitFinishLine(singleton.pathAdapter, singleton.trafficManager);
		
		////////////////////
		// AI

        if(context.raceMode == RaceMode.Multi)
        {
            // Multiplayer uses one slot per remote player plus the local one, and no AIs are
            // created.
            InitConcurrentInfos(context.nOtherCount);
        }
        else
        {
            // The arrays are sized for the player plus config.AICount AIs before the AIs exist, so
            // slot i + 1 is ready for each AIs[i].
            InitConcurrentInfos(singleton.config.AICount);

            yield return StartCoroutine(InitAIs(singleton.config.AICount, m_race.difficulty, m_race.level));

		    yield return null;
        }

        //////////////////////////////////////
        // HUD

        InitHudValues();

        ///////////////////

        UpdateRenderSettings(trackConfigs[0]);

        // The player car gets the HUD only after InitHudValues has run.
        playerCar.SetHud(hud);

        ////////////////

        if (Shader.globalMaximumLOD > 200)
        {
            // At a high shader LOD the player car gets a DynCubeMap lit by the main light; at
            // lower settings its renderers move to the PlayerCarRenderer layer instead.
            DynCubeMap reflect = playerObj.AddComponent<DynCubeMap>();
            reflect.mainLight = m_MainLight;
        }
        else
        {
            Renderer[] RendererArray  = playerObj.GetComponentsInChildren<Renderer>();
            foreach (Renderer rd in RendererArray)
            {
                rd.gameObject.layer = LayerMask.NameToLayer("PlayerCarRenderer");
            }
        }

		// The camera follows the player's centre of mass, which only exists after InitPlayer.
		m_CameraSmooth.SetTarget(playerObj.GetComponent<lwCar_Control>().CenterOfMass, playerCar);
		m_CZCamera.targetCar = playerCar;

		yield return null;

        if (AIs != null)
        {
            foreach (AIBrain AI in AIs)
            {
                // Each AI's position label is billboarded toward the race camera.
                AI.positionText.GetComponent<YUpBillboard>().m_Camera = m_CZCamera.transform;
            }
        }
		
		////////////////////
		// AUDIO

        InitBackgroundMusic();

        context.SetVolumeRatio(1f);
        yield return null;
    }

    /// <summary>
    /// Creates nAICount AI cars, one per frame, each disabled until DoCountDown enables it. Car
    /// models rotate through the catalogue after the player's car; with the player on car 4 of 6,
    /// the AIs get 5, 0, 1 and so on. Colors come from the player's car palette through an RndArray
    /// in which the player's own color is marked first.
    /// </summary>
    private IEnumerator InitAIs(int nAICount, AIDifficulty difficulty, int nLevel)
    {
        GameContext context = GameSingleton.Instance.context;
        int nPlayerCarId = context.selectedCar;
        Color[] carColors = AssetHolder.get().Car_Custom.carColors[nPlayerCarId].ColorArray;
        
        RndArray colorChoice = new RndArray(carColors.Length);
        colorChoice.SetValueAsChoosen(context.GetCarColorId(nPlayerCarId));

        AIs = new AIBrain[nAICount];
        for (int i = 0; i < nAICount; ++i)
        {
            AIs[i] = ((GameObject)Instantiate(AssetHolder.get().AI_Prefab)).GetComponentInChildren<AIBrain>();
            // The first argument i + 1 matches the AI's slot in the per-car arrays. The last
            // argument alternates sign as it grows: 1, -1, 2, -2 for AIs 0 to 3.
            if (i % 2 == 0)
            {
                AIs[i].Init(i + 1, difficulty, nLevel, i + 2, i / 2 + 1);
            }
            else
            {
                AIs[i].Init(i + 1, difficulty, nLevel, i + 2, -(i / 2 + 1));
            }

			AIs[i].enabled = false;
            AIs[i].Steering.enabled = false;

            AIVisual visual = AIs[i].Steering.visual;
            AssetHolder ah = AssetHolder.get();
            int nCarId = (nPlayerCarId + 1 + i) % ah.GetCarCount();
            visual.visualPrefab = (GameObject)Instantiate(ah.GetMenu_Car(nCarId));

            // AI visuals take the player's rigidbody mass, so InitPlayer must already have run.
            visual.rigidbody.mass = playerObj.rigidbody.mass;
            visual.Init();

            lwCar_Custom custom = visual.visualPrefab.GetComponent<lwCar_Custom>();
            // The color index is drawn from the RndArray set up above, and every AI uses sticker
            // set -1.
            custom.SetColor(carColors[colorChoice.ChooseValue()]);
            custom.SetSticker(ah.GetStickerSet(nCarId, -1));

            Transform aiTr = visual.transform;
            
            GameObject hardShadowObj = null;
            hardShadowObj = Instantiate(AssetHolder.get().HardShadow_Prefab, aiTr.position, Quaternion.identity) as GameObject;
            hardShadowObj.transform.parent = aiTr;
            hardShadowObj.transform.localScale = Vector3.one * 2.0f;
            hardShadowObj.transform.localPosition += Vector3.up * 0.1f;

            GameObject softShadowObj = null;
            bool bUseBlobShadow = true;
            // Quality level 0 or 1 uses the soft shadow prefab. Higher levels use the projector
            // prefab, turned 90 degrees about x and raised 5 units.
            if(QualitySettings.GetQualityLevel() <= 1)
            {
                bUseBlobShadow = false;
            }
            if(bUseBlobShadow)
            {
                softShadowObj = Instantiate(AssetHolder.get().ProjShadow_Prefab, aiTr.position, Quaternion.identity) as GameObject;
            }
            else
            {
                softShadowObj = Instantiate(AssetHolder.get().SoftShadow_Prefab, aiTr.position, Quaternion.identity) as GameObject;
            }
            softShadowObj.transform.parent = aiTr;
            if(bUseBlobShadow)
            {
                softShadowObj.transform.localRotation = Quaternion.Euler(90, 0, 0);
                softShadowObj.transform.localPosition += Vector3.up * 5.0f;
            }
            else
            {
                softShadowObj.transform.localScale = Vector3.one * 2.5f;
                softShadowObj.transform.localPosition += Vector3.up * 0.09f;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Picks the ambience clip for the first track's environment; an environment not listed leaves
    /// amb null, and then no ambience plays.
    /// </summary>
    private void InitBackgroundMusic()
    {
		AudioClip amb = null;
		AssetHolder assetHolder = AssetHolder.get();
		switch (environment)
		{
		case Environment.Beach:		amb = assetHolder.Amb_Beach;	break;
		case Environment.City:		amb = assetHolder.Amb_City;		break;
		case Environment.Country:	amb = assetHolder.Amb_Country;	break;
		case Environment.Desert:	amb = assetHolder.Amb_Desert;	break;
		case Environment.Mountain:	amb = assetHolder.Amb_Mountain; break;
		}

        if(amb != null)
        {
		    GameSingleton.Instance.context.PlayAmbiance(amb);
        }
    }

	/// <summary>
	/// Instantiates the camera prefab and starts both camera scripts in cutscene mode, so the
	/// countdown can place the camera until CameraCountDown(1) hands it back. Glow, contrast and
	/// flare settings come from the first track.
	/// </summary>
	private void InitCamera(TrackConfig trackConfig)
	{
		m_CameraObj = (GameObject)Instantiate(
			AssetHolder.get().Camera_Prefab);
		m_CZCamera = m_CameraObj.GetComponent<CZCamera>();
		m_CameraSmooth = m_CameraObj.GetComponent<CamSmoothFollow>();
       
        m_CZCamera.CutScenePlaying = true;
        m_CameraSmooth.m_bCutScenePlaying = true;

        GlowEffect effect = m_CameraObj.GetComponent<GlowEffect>();
        effect.glowIntensity = trackConfig.glowIntensity;
        effect.glowTint = trackConfig.glowTint;

        ContrastStretchEffect contrast = m_CameraObj.GetComponent<ContrastStretchEffect>();
        contrast.limitMinimum = trackConfig.contrastLimitMin;
        contrast.limitMaximum = trackConfig.contrastLimitMax;

        // Without a flare layer on the track, the FlareLayer component is destroyed and the bloom
        // and lens flare effect is disabled.
        if(!trackConfig.flareLayer)
        {
            Destroy(m_CameraObj.GetComponent("FlareLayer"));
        }
        m_CameraObj.GetComponent<BloomAndLensFlares>().enabled = trackConfig.flareLayer;
	}

    /// <summary>
    /// Sizes the per-car arrays at nAICount + 1, slot 0 for the player, and marks every slot as not
    /// arrived. Ranking starts reversed; with 3 AIs it is 3, 2, 1, 0, and DoCountDown rewrites it
    /// before the race.
    /// </summary>
    private void InitConcurrentInfos(int nAICount)
	{
        int nConcurCount = nAICount + 1;
        Ranking = new int[nConcurCount];
        ArrivalRaceTime = new float[nConcurCount];
        ArrivalOrder = new int[nConcurCount];
        Arrived = new bool[nConcurCount];
        for (int i = 0; i < nConcurCount; ++i)
        {
            Ranking[i] = nConcurCount - i - 1;
            ArrivalRaceTime[i] = -1f;
            ArrivalOrder[i] = -1;
            Arrived[i] = false;
        }
	}

    /// <summary>
    /// When bInstantiate is set, instantiates the track's two decor roots from their prefabs or
    /// creates empty ones where a prefab is missing. It then static-batches both to cut draw calls.
    /// </summary>
    private void InitDecors(TrackConfig trackConfig, bool bInstantiate)
	{
        GameSingleton.Instance.terrainInfos = null;
		if (bInstantiate)
        {
            if(trackConfig.Decor1 != null) 
			    trackConfig.Decor1 = (Transform)Instantiate(trackConfig.Decor1);
            else
			    trackConfig.Decor1 = (new GameObject("Decor1")).transform;

            if (trackConfig.Decor2 != null)
                trackConfig.Decor2 = (Transform)Instantiate(trackConfig.Decor2);
            else
                trackConfig.Decor2 = (new GameObject("Decor2")).transform;
		}
        StaticBatchingUtility.Combine(trackConfig.Decor1.gameObject);
        StaticBatchingUtility.Combine(trackConfig.Decor2.gameObject);

        // Hack for compiling a terrain !
        if(GameSingleton.Instance.terrainInfos == null)
        {
            // Layer 2 is Unity's built-in Ignore Raycast layer. Decor goes there whenever
            // terrainInfos is still null, and this method nulled it at its start.
            lwUtils.SetLayerRecursively(trackConfig.Decor1, 2);
            lwUtils.SetLayerRecursively(trackConfig.Decor2, 2);
        }
	}

	/// <summary>
	/// In the editor, a DynamicRoad or DynamicVisual already in the scene is reused; otherwise both
	/// are created on one new GameObject. Visual settings are copied from GameConfig before either
	/// Init runs, and the road is published in the singleton last, where InitPlayer and the crash
	/// cutscenes read it.
	/// </summary>
	private void InitDynamicRoad()
	{
		DynamicRoad dynamicRoad = null;
        if (Application.isEditor)
        {
            dynamicRoad = (DynamicRoad)FindObjectOfType(typeof(DynamicRoad));
        }
		if (dynamicRoad == null)
		{
			GameObject go = new GameObject("DynamicRoad");
			dynamicRoad = go.AddComponent<DynamicRoad>();
		}

		DynamicVisual dynamicVisual = null;
        if (Application.isEditor)
        {
            dynamicVisual = (DynamicVisual)FindObjectOfType(typeof(DynamicVisual));
        }
		if (dynamicVisual == null)
		{
			dynamicVisual = dynamicRoad.gameObject.AddComponent<DynamicVisual>();
		}

		GameConfig config = GameSingleton.Instance.config;
		dynamicVisual.visiblePropsSegmentCount = config.visiblePropsSegmentCount;
		dynamicVisual.propsCountPerSegment = config.propsCountPerSegment;

		dynamicRoad.Init();
		dynamicVisual.Init();

		GameSingleton.Instance.dynamicRoad = dynamicRoad;
	}

	/// <summary>
	/// Places the finish line prefab on the path point of the end track's finish control point and
	/// scales it to the road width. It then routes finish-line triggers to the local or the
	/// multiplayer handler. It needs InitPathServices and InitTrafficManager to have run.
	/// </summary>
	private void InitFinishLine(NeverEndingPath pathAdapter, TrafficManager trafficManager)
    {
		int nControlPointIndexOfEndTrack = pathAdapter.pathService.GetTrackConfig(m_nEndTrackIndex).finishControlPointIndex;
		Transform trParent;
		Vector3 v3LocalTranslation;
		// The first argument equals the end index that InitPathServices passed to the adapter; the
		// wrapper also returns the parent transform and local offset the finish line must use.
		IList<PathPoint> listToUse = pathAdapter.GetWrapperForLevel(m_nEndControlPointIndex - nControlPointIndexOfEndTrack,
			1, pathAdapter.VisualSubdivisionLevel, out v3LocalTranslation, out trParent);
		PathPoint pathPoint = listToUse[nControlPointIndexOfEndTrack * 16 + 1];

		GameObject goFinishLine = (GameObject)Instantiate(AssetHolder.get().FinishLine_Prefab);
        Transform trFinishLine = goFinishLine.transform;
		trFinishLine.parent = trParent;
		trFinishLine.localPosition = v3LocalTranslation + pathPoint.v3Position;
        trFinishLine.localRotation = Quaternion.LookRotation(pathPoint.v3Tangent, pathPoint.v3Normal);

		Vector3 v3Scale = trFinishLine.localScale;
		// Scale grows by half the road width over the lane width: a 12-unit road with 3-unit lanes
		// doubles the x and z scale.
		v3Scale.x *= (0.5f * pathPoint.fWidth) / trafficManager.laneWidth;
		v3Scale.z *= (0.5f * pathPoint.fWidth) / trafficManager.laneWidth;

		trFinishLine.localScale = v3Scale;

        // In multiplayer, crossing the line only sends a message and does not mark Arrived
        // locally.
        if(GameSingleton.Instance.context.raceMode == RaceMode.Multi)
        {
		    FinishLineTrigger.SetOnFinishLineDelegate(Racing_OnFinishLineMulti);
        }
        else
        {
            FinishLineTrigger.SetOnFinishLineDelegate(Racing_OnFinishLine);
        }
    }

	/// <summary>
	/// Loads and instantiates the in-game HUD from Resources, then hides four distance markers
	/// until the countdown sets real values.
	/// </summary>
	private void InitHUD()
    {
        GameObject hudPrefab = (GameObject)Instantiate(Resources.Load("GUI_Ingame/HUDAnuman"));
        hud = hudPrefab.GetComponent<Hud>();

        hud.SetDistanceRatioArray(new float[] { -1000f, -1000f, -1000f, -1000f });
    }

	private void InitHudValues()
	{
        hud.InitValues();
	}

	/// <summary>
	/// Loads two far lightmaps from a Resources folder named after the first eight characters of
	/// the track asset name and installs them as the scene lightmaps. String.Remove(8) throws if
	/// the name is shorter than eight characters, and a texture that is not found leaves that
	/// lightmap null.
	/// </summary>
	private void InitLightmaps(TrackConfig trackConfig)
    {
        string mapname = trackConfig.TrackAsset.name;
		mapname = mapname.Remove(8);

        LightmapData[] lightmapData = new LightmapData[2];
        for (int i = 0; i < 2; ++i)
        {
            lightmapData[i] = new LightmapData();
        }
        for (int i = 0; i < 2; ++i)
        {
            Debug.Log("ressources : LightmapsCZC/" + mapname + "/LightmapFar-" + i.ToString());
            lightmapData[i].lightmapFar = Resources.Load("LightmapsCZC/" + mapname + "/LightmapFar-" + i.ToString(), typeof(Texture2D)) as Texture2D;
        }

        LightmapSettings.lightmaps = lightmapData;
    }

	/// <summary>
	/// In the editor, any Light already in the scene becomes the main light; otherwise the track's
	/// light prefab is instantiated. Soft shadows at strength 0.8 are used only when the shader LOD
	/// limit is above 200.
	/// </summary>
	private void InitLightAndShadows(TrackConfig trackConfig)
	{
		m_MainLight =  null;
        if (Application.isEditor)
        {
            m_MainLight = (Light)FindObjectOfType(typeof(Light));
        }
		
		if (m_MainLight == null)
		{
			GameObject goLight = (GameObject)Instantiate(trackConfig.MainLight);
			m_MainLight = goLight.GetComponent<Light>();
		}

        if (Shader.globalMaximumLOD > 200)
        {
            m_MainLight.shadows = LightShadows.Soft;
            m_MainLight.shadowStrength = 0.8f;
        }
        else
        {
            m_MainLight.shadows = LightShadows.None;
        }
	}

	/// <summary>
	/// Builds, or in the editor reuses, the PathService fed with all tracks and the NeverEndingPath
	/// adapter over it, then computes the finish in control points across the chain. Each track
	/// before the last adds its control point count minus one, and the finish segment adds 4 points
	/// per segment. For example, a first track of 21 points and finish segment 3 give 20 + 12 = 32
	/// for the adapter.
	/// </summary>
	private void InitPathServices(TrackConfig[] trackConfigs)
	{
		PathService serviceToUse = null;
        if (Application.isEditor)
        {
            serviceToUse = (PathService)FindObjectOfType(typeof(PathService));
        }
		if (serviceToUse == null)
		{
			GameObject go = new GameObject("PathService");
			serviceToUse = go.AddComponent<PathService>();
		}
        serviceToUse.tracks.AddRange(trackConfigs);
		serviceToUse.Init();

		NeverEndingPath adapter = null;
        if (Application.isEditor)
        {
            adapter = (NeverEndingPath)FindObjectOfType(typeof(NeverEndingPath));
        }
		if (adapter == null)
		{
			adapter = serviceToUse.gameObject.AddComponent<NeverEndingPath>();
		}
		adapter.Init(serviceToUse);
		GameSingleton.Instance.pathAdapter = adapter;

		m_nEndControlPointIndex = 0;
		int nTrackCount = trackConfigs.Length;
		for (int i = 0; i < nTrackCount - 1; ++i)
		{
			m_nEndControlPointIndex += adapter.pathService.GetControlPointCount(i) - 1;
		}
		TrackConfig goalTrack = adapter.pathService.GetTrackConfig(nTrackCount - 1);
		m_nEndControlPointIndex += goalTrack.finishSegmentIndex * 4;

		adapter.endTrackIndex = m_nEndTrackIndex;
		adapter.endControlPointIndex = m_nEndControlPointIndex;
		// This is added after the adapter was given its index, so the adapter's
		// endControlPointIndex stops at the finish segment while m_nEndControlPointIndex reaches
		// the finish control point itself; with finishControlPointIndex 2, the example's 32
		// becomes 34.
		m_nEndControlPointIndex += goalTrack.finishControlPointIndex;
	}

	/// <summary>
	/// Spawns the player car at the road's spawn point and attaches its hard and soft shadows. In
	/// multiplayer it first spawns one ghost model per other player, spread sideways by network id.
	/// Returns the car's gameplay component, which Init hands to traffic, HUD and camera.
	/// </summary>
	private lwCar_Gameplay InitPlayer(DynamicRoad dynamicRoad)
	{
		Vector3		v3InitialPosition;
		Quaternion	rotInit;
		dynamicRoad.GetValidSpawn(out v3InitialPosition, out rotInit);
        GameContext context = GameSingleton.Instance.context;
        AssetHolder ah = AssetHolder.get();

        if(context.raceMode == RaceMode.Multi)
        {
            // Cars sit 3 units apart along the world x axis, centred on the spawn: with 2 others
            // the row starts at -3, so ids 0, 1 and 2 stand at -3, 0 and 3.
            float fCarInterval = 3;
            float fCarLine = (context.nOtherCount * fCarInterval);
            float fCarStart = -fCarLine * 0.5f;

            for(int i = 0; i < context.nOtherCount; ++i)
            {
                float fOffset = fCarStart + fCarInterval * context.others[i].nId;
                Vector3 v3GhostPosition = (v3InitialPosition + Vector3.right * fOffset);
                GameObject visualObj = (GameObject)Instantiate(AssetHolder.get().GetMenu_Car(context.others[i].nCarId), v3GhostPosition, rotInit);
                // Ghosts get the Ghost tag and layer and a NetVehicleNumber, and their model is
                // stored on the context entry, where the racing loop looks for its NetworkCar.
                visualObj.tag = "Ghost";
                visualObj.layer = LayerMask.NameToLayer("Ghost");
                lwCar_Custom customs = visualObj.GetComponent<lwCar_Custom>();
                if(customs != null)
                {
                    customs.SetColor(
                        ah.Car_Custom.carColors[context.others[i].nCarId].ColorArray[context.others[i].nColorId]);
                    customs.SetSticker(ah.GetStickerSet(context.others[i].nCarId, context.others[i].nStickerId));
                }

                lwCar_Upgrades upgrades = visualObj.GetComponent<lwCar_Upgrades>();
                if(upgrades != null)
                {
                    // Upgrade ids go in bull, rims, spoiler, turbo order, the same order as the
                    // Upgrades values.
                    int[] upgradesIds = { context.others[i].nBullbarsId,
                                            context.others[i].nRimsId,
                                            context.others[i].nSpoilerId,
                                            context.others[i].nTurboId
                                        };
                    upgrades.UpdateUpgrades(upgradesIds);
                }

                visualObj.AddComponent<NetVehicleNumber>().nNumPlayerId = context.others[i].nId;

                context.others[i].visualObj = visualObj;
            }

            // The local car takes the place of its own network id in the same row.
            v3InitialPosition += Vector3.right * (fCarStart + fCarInterval*context.nNetPlayerId);
        }

		
		playerObj = (GameObject)Instantiate(ah.GetPlayable_Car(GameSingleton.Instance.context.selectedCar),
			v3InitialPosition, rotInit);
        playerStats = playerObj.GetComponent<lwCar_Stats>();

		// From here on the dynamic road tracks the player's transform.
		dynamicRoad.playerTransform = playerObj.transform;

		lwCar_Gameplay playerCar = playerObj.GetComponent<lwCar_Gameplay>();
        playerCar.DynRoad = dynamicRoad;


        /////////////
        // SHADOW
        GameObject hardShadowObj = null;
        bool bUseBlobShadow = true;

        hardShadowObj = Instantiate(AssetHolder.get().HardShadow_Prefab, playerCar.VisualRoot.position, Quaternion.identity) as GameObject;
        hardShadowObj.transform.parent = playerCar.VisualRoot;
        hardShadowObj.transform.localScale = Vector3.one * 2.0f;
        hardShadowObj.transform.localPosition += Vector3.up * 0.1f;

        GameObject softShadowObj = null;
        // The same quality rule applies as for AIs. The player's projector shadow gets no extra
        // scale, and carFX only receives the soft shadow object when the non-projector prefab was
        // used.
        if(QualitySettings.GetQualityLevel() <= 1)
        {
            bUseBlobShadow = false;
        }
        if(bUseBlobShadow)
        {
            softShadowObj = Instantiate(AssetHolder.get().ProjShadow_Prefab, playerCar.VisualRoot.position, Quaternion.identity) as GameObject;
        }
        else
        {
            softShadowObj = Instantiate(AssetHolder.get().SoftShadow_Prefab, playerCar.VisualRoot.position, Quaternion.identity) as GameObject;
        }
        softShadowObj.transform.parent = playerCar.VisualRoot;
        if(bUseBlobShadow)
        {
            softShadowObj.transform.localRotation = Quaternion.Euler(90, 0, 0);
            softShadowObj.transform.localPosition += Vector3.up * 5.0f;
        }
        else
        {
            softShadowObj.transform.localScale = Vector3.one * 2.5f;
        }

        lwCar_FX carFX = playerObj.GetComponent<lwCar_FX>();
        if(carFX != null)
        {
            carFX.m_softShadowObj = (bUseBlobShadow) ? null : softShadowObj;
            carFX.m_hardShadowObj = hardShadowObj;
        }

        return playerCar;
	}

	private void InitSkidmarks()
	{
        Instantiate(AssetHolder.get().SkidmarksPrefab);
	}

	/// <summary>
	/// Creates, or in the editor reuses, the traffic manager and publishes it in the singleton
	/// before calling its Init, then gives it the player car. Multiplayer races deactivate and stop
	/// traffic right away.
	/// </summary>
	private void InitTrafficManager(lwCar_Gameplay playerCar)
	{
		TrafficManager trafficManager = null;
        if (Application.isEditor)
        {
            trafficManager = (TrafficManager)FindObjectOfType(typeof(TrafficManager));
        }
		if (trafficManager == null)
		{
			GameObject go = new GameObject("TrafficManager");
			trafficManager = go.AddComponent<TrafficManager>();
		}

		GameSingleton.Instance.trafficManager = trafficManager;

        trafficManager.Init();

        trafficManager.SetPlayerCar(playerCar);
        if (GameSingleton.Instance.context.raceMode == RaceMode.Multi)
        {
            trafficManager.SetActive(false);
            trafficManager.StopTraffic();
        }

    }

    /// <summary>
    /// Copies fog, ambient light and skybox from a track into the global RenderSettings; a null
    /// track is ignored.
    /// </summary>
    public void UpdateRenderSettings(TrackConfig trackConfig)
    {
        if(trackConfig == null)
        {
            return;
        }

		RenderSettings.fogColor = trackConfig.fogColor;
		RenderSettings.fogMode = trackConfig.fogMode;
		RenderSettings.fogDensity = trackConfig.fogDensity;
		RenderSettings.fogStartDistance = trackConfig.fogStartDistance;
		RenderSettings.fogEndDistance = trackConfig.fogEndDistance;
		RenderSettings.ambientLight = trackConfig.ambientLight;
		RenderSettings.skybox = trackConfig.SkyBox;
    }

    /// <summary>
    /// The server waits until all others report ready and only then sends its own ready message; a
    /// client sends first and then waits. Once that wait ends, each side allocates a NetworkViewID
    /// and announces its network vehicle. Both waits poll once per frame with no time limit.
    /// </summary>
    private IEnumerator WaitOtherPlayer()
    {
        GameContext context = GameSingleton.Instance.context;
        
        // Wait all other
        NetRcpMsg msg = context.netRcpMsg;
        // Serveur wait
        if (Network.isServer)
        {
            while (!context.AreAllOthersReady())
            {
                yield return null;
            }
        }

        if (msg != null)
        {
            msg.SendRcpMsgReady(context.nNetPlayerId);
        }

        // Client wait
        if (Network.isClient)
        {
            while (!context.AreAllOthersReady())
            {
                yield return null;
            }
        }

        // Create balise only when all are ready
        if (msg != null)
        {
            NetworkViewID viewID = Network.AllocateViewID();
            msg.SendRcpMsgNetVehicle(context.nNetPlayerId, viewID);
        }

        yield return null;
    }

	/// <summary>
	/// Resets the distance markers and ranking for the start, snaps the camera to its first view,
	/// then counts down once per second, showing 3, 2, 1 and 0 with a camera shot for each. After 0
	/// it enables the AIs, starts the timer and enters Racing. The zero stays on screen one more
	/// second through WaitToRemoveGO.
	/// </summary>
	private IEnumerator DoCountDown()
	{
		phase = GameState.Phase.CountDown;

        int nCarCount = Ranking.Count;
        float[] distanceRatioArray = new float[nCarCount];
        for (int i = 0; i < nCarCount; ++i)
        {
            distanceRatioArray[i] = 0;
            // Ranking becomes nCarCount down to 1; 4 cars give 4, 3, 2, 1, so the player starts
            // last.
            Ranking[i] = nCarCount - i;
        }

        hud.SetDistanceRatioArray(distanceRatioArray);

        // RaceLength reads 10 until Racing computes the real length.
        m_fRaceLength = 10;

        if (AIs != null)
        {
            foreach (AIBrain ai in AIs)
            {
                ai.UpdateIndicator();
            }
        }

        CameraCountDown(-1);

        yield return new WaitForSeconds(1f);
		
		// Starting from 3, the loop shows 3, 2 and 1 for a second each and exits when CountDown
		// reaches 0, which the lines below show.
		do
		{
            hud.SetCountDown(CountDown);
            CameraCountDown(CountDown);

			yield return new WaitForSeconds(1f);

			--CountDown;
		}
		while (CountDown > 0);

        hud.SetCountDown(CountDown);
        CameraCountDown(CountDown);

        if (AIs != null)
        {
            foreach (AIBrain AI in AIs)
            {
                AI.enabled = true;
                AI.Steering.enabled = true;
                AI.Steering.visual.enabled = true;
            }
        }
		
		timer.StartTimer();

		phase = GameState.Phase.Racing;
		// Started without waiting, so Racing begins while the zero is still shown.
		StartCoroutine(WaitToRemoveGO());
	}

	private IEnumerator WaitToRemoveGO()
    {
        yield return new WaitForSeconds(1f);
        hud.SetCountDown(-1);	//Show ""
    }

    /// <summary>
    /// Runs once per frame while phase stays Racing and no end has been found, feeding progress
    /// ratios to the ranking and the HUD. Multiplayer reads remote progress from each ghost's
    /// NetworkCar; the server closes the race at the first arrival, and a client stops once every
    /// Arrived flag is set. Single player ends the race once the player has arrived, by trigger or
    /// by passing RaceLength, then ranks the remaining cars by distance.
    /// </summary>
    private IEnumerator Racing()
    {
        GameContext context = GameSingleton.Instance.context;

		phase = GameState.Phase.Racing;

		// Variables
		NeverEndingPath pathAdapter = GameSingleton.Instance.pathAdapter;

		bool endOfRace = false;
		// Length in path units is 2^VisualSubdivisionLevel times the finish control point index;
		// level 2 and index 34 give 136.
		m_fRaceLength = Mathf.Pow(2, pathAdapter.VisualSubdivisionLevel) * m_nEndControlPointIndex;
		// Outside multiplayer this reads AIs.Length, which InitAIs has set.
		int nCarCount = (context.raceMode == RaceMode.Multi) ? context.nOtherCount + 1 : AIs.Length + 1;
		float[] distanceRatioArray = new float[nCarCount];
		SortedList<float, int> sortedDistanceRatios = new SortedList<float, int>(nCarCount);

		// Cash total at the last police trigger; Racing_CheckInfringements updates it.
		float fPreviousInfringement = 0;

        if (context.raceMode == RaceMode.Multi)
        {
            // Power Loop
            while (!endOfRace && phase == GameState.Phase.Racing)
            {
                // Measure progress
                float fPlayerZ = playerObj.GetComponent<VehicleAdapter>().Position.z;

                // In multiplayer the ratios are clamped to 0..1. Slot i + 1 belongs to others[i]
                // and keeps its last value while that ghost has no NetworkCar.
                distanceRatioArray[0] = Mathf.Clamp01(fPlayerZ / m_fRaceLength);

				for (int i = 0; i < context.nOtherCount; ++i)
				{
					if (context.others[i].visualObj != null)
					{
						NetworkCar network = context.others[i].visualObj.GetComponentInChildren<NetworkCar>();
						if (network != null)
						{
							float fOtherZ = network.PlayerZ;
							distanceRatioArray[i + 1] = Mathf.Clamp01(fOtherZ / m_fRaceLength);
                        }
                    }
                }

                if (context.NetworkPrefabInstance != null)
                {
					NetworkCar local = playerObj.GetComponentInChildren<NetworkCar>();
					if (local != null)
				    {
					    // Publishes the player's z into the local NetworkCar's PlayerZ, the same
					    // field read from the ghosts above.
					    local.PlayerZ = fPlayerZ;
					}
				}

                // Update internal and Hud rankings
                Racing_UpdateRanking(distanceRatioArray, sortedDistanceRatios);
                hud.SetDistanceRatioArray(distanceRatioArray);

                // Server is allowed to end the game
                if (Network.isServer)
                {
                    // Test if one car is at the end
                    if (IsOneCarArrived())
                    {
                        // Race is not interupted until all the cars are at the goal.
                        float fTime = timer.time;
                        // Cars still on track are walked from furthest ahead to furthest behind,
                        // and each finishes with an extrapolated time: 60 s elapsed at ratio 0.75
                        // gives 80 s. The sorted list only holds cars that had not arrived at the
                        // last ranking update.
                        int nCount = sortedDistanceRatios.Values.Count;
                        for (int i = nCount - 1; i >= 0; --i)
                        {
                            int nID = sortedDistanceRatios.Values[i];
                            Racing_OnFinishLine(nID, fTime / distanceRatioArray[nID]);
                        }

                        // Send the End of the game, containing ranking data.
                        if (context.netRcpMsg != null)
                        {
                            // Ranking data is one '#'-separated string of finisher slot and time
                            // pairs in finishing order; two cars give a string such as
                            // 1#42.5#0#50.
                            string sRankData = string.Empty;
                            for (int i = 0; i < nCarCount; ++i)
                            {
                                if (i != 0)
                                {
                                    sRankData += "#";
                                }
                                sRankData += ArrivalOrder[i];
                                sRankData += "#";
                                sRankData += ArrivalRaceTime[i];
                            }
                            context.netRcpMsg.SendRcpMsgEndGame(sRankData);
                        }

                        endOfRace = true;
                    }
                }
                // Client ?
                else if (AreAllCarsArrived())
                {
                    // Server has already computed all ranking and race time.
                    endOfRace = true;
                }

                // The client branch has no step of its own that marks arrivals; it waits for
                // Arrived to be filled through the public Racing_OnFinishLine.
                yield return null;
            }
        }
        else
        {
            // Power Loop
            while (!endOfRace && phase == GameState.Phase.Racing)
            {
                // Measure progress
                float fPlayerZ = playerObj.GetComponent<VehicleAdapter>().Position.z;

                // Win AI path is in loop (endless) so comparaison is a bit more complex
                if (!Arrived[0] && fPlayerZ < m_fRaceLength)
                {
                    // With a finish index of 0 there is no distance to race, so the loop ends at
                    // once without marking anyone arrived.
                    if (m_nEndControlPointIndex == 0)
                    {
                        endOfRace = true;
                        yield break;
                    }

                    // The returned flag tells the player car whether an AI is just ahead; see
                    // Racing_CalculateAIRatio.
                    bool bNeedStickRaycast = Racing_CalculateAIRatio(fPlayerZ, m_fRaceLength, distanceRatioArray);

                    for (int i = 1; i <= AIs.Length; ++i)
                    {
                        if (!Arrived[i])
                        {
                            // An AI is marked arrived at the current timer value once its path
                            // index passes RaceLength; this does not end the race.
                            if (AIs[i - 1].Steering.GlobalPathIndex > m_fRaceLength)
                            {
                                Racing_OnFinishLine(i);
                            }
                        }
                    }

                    Racing_UpdateRanking(distanceRatioArray, sortedDistanceRatios);

                    // Written every frame, so the flag turns off again as soon as no AI is in
                    // range.
                    playerObj.GetComponent<lwCar_Gameplay>().m_bNeedStickRaycast = bNeedStickRaycast;

                    // Update visual
                    hud.SetDistanceRatioArray(distanceRatioArray);

                    // Check if player avoided police
                    Racing_CheckInfringements(ref fPreviousInfringement);

                    yield return null;
                }
                else // One car has finished
                {
                    // Race is not interupted until all the cars are at the goal.
                    float fTime = timer.time;
                    // When the finish trigger has already set Arrived[0], that record stands; a
                    // player who passed RaceLength without it is recorded here with the current
                    // time.
                    if (!Arrived[0])
                    {
                        Racing_OnFinishLine(0);
                    }

                    // Ranking is refreshed after the player is marked, so the sorted list only
                    // holds cars still racing; these are then finished from the leader backward
                    // with times scaled by their progress.
                    Racing_UpdateRanking(distanceRatioArray, sortedDistanceRatios);

                    int nCount = sortedDistanceRatios.Values.Count;
                    for (int i = nCount - 1; i >= 0; --i)
                    {
                        int nID = sortedDistanceRatios.Values[i];
                        Racing_OnFinishLine(nID, fTime / distanceRatioArray[nID]);
                    }

                    endOfRace = true;
				    yield break;
                }
            }
        }
    }

    // return if car in range
    private bool Racing_CalculateAIRatio(float fPlayerZ, float fRaceLength, float[] distanceRatioArray)
    {
        // Writes unclamped progress ratios for the player (slot 0) and each AI into
        // distanceRatioArray and reports whether any AI sits between the player and
        // m_fStickRayDisanceTest units ahead. An arrived AI keeps its last ratio, and a null AI is
        // hidden with -1000. With the player at 100, an AI at 103 returns true, while AIs at 99 or
        // 105 do not.
        bool bNeedStickRaycast = false;

        distanceRatioArray[0] = fPlayerZ / fRaceLength;
        int i = 0;
        for (; i < AIs.Length; ++i)
        {
            if (AIs[i] != null)
            {
                float fAIZ = AIs[i].Steering.GlobalPathIndex;
                if (!Arrived[i + 1])
                {
                    distanceRatioArray[i + 1] = fAIZ / fRaceLength;
                }
                
                if (!bNeedStickRaycast && fAIZ >= fPlayerZ && fAIZ < fPlayerZ + m_fStickRayDisanceTest)
                {
                    bNeedStickRaycast = true;
                }
            }
            else
            {
                distanceRatioArray[i + 1] = -1000;
            }
        }
        // The remaining HUD slots, up to the array's end, are filled with -1000 to hide them,
        // matching the initial array set in InitHUD.
        for (; i < distanceRatioArray.Length - 1; ++i)
        {
            distanceRatioArray[i + 1] = -1000;
        }

        return bNeedStickRaycast;
    }

    /// <summary>
    /// Calls the police when the player's cash gain has grown by at least the race's infringement
    /// threshold since the last trigger; with threshold 500 and the last trigger at 1200, it fires
    /// at 1700. Once police are called, the baseline follows the cash on every frame.
    /// </summary>
    private void Racing_CheckInfringements(ref float fPreviousInfringement)
    {
        float fInfringementCash = playerStats.GetCashGain();
        if (isPoliceCalled || fInfringementCash - fPreviousInfringement >= m_race.infringementThreshold)
		{
			fPreviousInfringement = fInfringementCash;

			isPoliceCalled = true;
		}
    }

    /// <summary>
    /// Reports the local player's network id whenever the finish trigger fires; Arrived is not
    /// changed here.
    /// </summary>
    private void Racing_OnFinishLineMulti(int nID)
    {
        GameContext context = GameSingleton.Instance.context;
        if (context.netRcpMsg != null)
        {
            context.netRcpMsg.SendRcpMsgFinishLine(context.nNetPlayerId);
        }
    }

	/// <summary>
	/// Records an arrival at the current timer value.
	/// </summary>
	public void Racing_OnFinishLine(int nID)
	{
		Racing_OnFinishLine(nID, timer.time);
	}

    /// <summary>
    /// A car already marked is ignored, so each slot finishes once. Otherwise the car and time are
    /// stored at the next finishing position and the car is given that position: the first call
    /// sets Ranking[nID] to 1, the next to 2.
    /// </summary>
    public void Racing_OnFinishLine(int nID, float fTime)
    {
        if (Arrived[nID])
        {
            return;
        }
            
        Arrived[nID] = true;
        ArrivalOrder[m_nArrivedCount] = nID;
        ArrivalRaceTime[m_nArrivedCount++] = fTime;

        Ranking[nID] = m_nArrivedCount;
    }

    /// <summary>
    /// Returns false while the arrays have not been created.
    /// </summary>
    public bool IsOneCarArrived()
    {
		if (Arrived != null)
		{
            for (int i = Arrived.Length, j = 0; j < i; ++j)
			{
				if (Arrived[j])
				{
					return true;
				}
			}			
		}
		return false;
    }

    /// <summary>
    /// Also false before the arrays exist, so a client's loop cannot end before InitConcurrentInfos
    /// has run.
    /// </summary>
    public bool AreAllCarsArrived()
    {
		if (Arrived != null)
		{
			for (int i = Arrived.Length, j = 0; j < i; ++j)
			{
				if (!Arrived[j])
				{
					return false;
				}
			}
			return true;
		}
		return false;
    }

    /// <summary>
    /// Ranks the cars still racing by ascending progress ratio, so the least advanced gets the last
    /// place, nCarCount. Arrived cars keep the positions Racing_OnFinishLine gave them, because the
    /// remaining places are handed out from the bottom up. For example, 3 cars with none arrived
    /// and ratios 0.5, 0.7 and 0.2 give Ranking 2, 1, 3.
    /// </summary>
    private void Racing_UpdateRanking(float[] distanceRatioArray, SortedList<float, int> sortedDistanceRatios)
    {
        sortedDistanceRatios.Clear();

        int nCarCount = Ranking.Count;
        for (int i = 0; i < nCarCount; ++i)
        {
            // already arrived ?
            if (Arrived[i])
            {
                continue;
            }

            // Equality with gap offset, fix sorted list not working with equal values.
            while (sortedDistanceRatios.ContainsKey(distanceRatioArray[i]))
            {
                // SortedList keys must be unique, so a tied ratio is nudged up by 0.0001 until its
                // key is free; the nudged value is written back into distanceRatioArray and so
                // reaches the HUD too.
                distanceRatioArray[i] += 0.0001f;
            }

            sortedDistanceRatios.Add(distanceRatioArray[i], i);
        }
        
        IList<int> sortedRanking = sortedDistanceRatios.Values;
        // The list holds nCarCount - m_nArrivedCount entries, one per car still racing.
        for (int i = 0; i < (nCarCount - m_nArrivedCount); ++i)
        {
            Ranking[sortedRanking[i]] = nCarCount - i;
        }
    }

    /// <summary>
    /// Freezes the timer, puts the camera into cutscene mode, stops traffic and lets each AI coast
    /// to a stop. It then records the result, awards stars and cash, and waits on the HUD's ending
    /// sequence. It expects Ranking and ArrivalRaceTime filled by Racing, with Ranking[0] - 1
    /// pointing at the player's finish time.
    /// </summary>
    private IEnumerator EndOfRace()
    {
		phase = GameState.Phase.EndOfRace;

		timer.PauseTimer();
		
		m_CameraSmooth.m_bCutScenePlaying = true;
		m_CZCamera.CutScenePlaying = true;

		GameSingleton.Instance.trafficManager.StopTraffic();

		if (AIs != null)
		{
            for (int i = 0; i < AIs.Length; ++i)
            {
                AIs[i].Steering.enabled = false;

				// End of Race cruise speed depends on whether or not the player wins
				float fTimeMax = Ranking[0] > Ranking[i+1] ? 3f : 0.5f;

                // Steering is off and the rigidbody is made kinematic, so from here only
                // EndOFRace_MoveAI moves the car, starting from its last velocity.
                StartCoroutine(EndOFRace_MoveAI(AIs[i].Steering.visual, AIs[i].Steering.visual.rigidbody.velocity, fTimeMax));
                AIs[i].Steering.visual.rigidbody.isKinematic = true;
			}
		}
		
		// Clearing the flag also hides the HUD gyro through the property setter.
		isPoliceCalled = false;

		GameContext gc = GameSingleton.Instance.context;
		lwCar_Stats stats = playerObj.GetComponent<lwCar_Stats>();
		gc.RecordRaceRankTime(Ranking[0], Ranking.Count, ArrivalRaceTime[Ranking[0] - 1], ArrivalRaceTime[1]);

		int nStarCount = 0;
		int extraStarGain = 0;
		int nNewStarWin = 0;
		int nCurrentPlayerStars = gc.GetPlayerStarCount();
		IList<string> lNewStatePlayerList = null;
		int nStarAlreadyWon = 0;

		if (gc.raceMode == RaceMode.Career)
		{
			nStarCount = EndOfRace_ComputeGoals();
			nStarAlreadyWon = gc.GetCurrentCupRaceStarCount();
			// Only newly reached stars pay: with 1 star already won and 3 now, bounties [1] and
			// [2] are added and nNewStarWin becomes 2. No new stars leaves lNewStatePlayerList
			// null.
			if (nStarAlreadyWon < nStarCount)
			{
				for (int i = nStarAlreadyWon; i < nStarCount; ++i)
				{
					extraStarGain += m_race.StarBountyArray[i];
					++nNewStarWin;
				}
				gc.SetCurrentCupRaceStarCount(nStarCount);
				// ChangesInPlayerStats gets the star total from before this race, so its
				// thresholds can compare before and after.
				lNewStatePlayerList = ChangesInPlayerStats(nCurrentPlayerStars, nNewStarWin);
				gc.UpdateFinishedCareerStarCount();
			}
		}

		// Cash from the race's stats is credited in every mode, plus any star bounties.
		gc.ModifyCash(stats.GetCashGain() + extraStarGain);

        yield return StartCoroutine(hud.ShowEndingMessage(
			Ranking, ArrivalRaceTime, m_CZCamera, playerObj,
			gc.raceMode == RaceMode.Career, nStarAlreadyWon, nStarCount, m_race.StarBountyArray, extraStarGain, lNewStatePlayerList, m_race));
	}

	/// <summary>
	/// Moves the visual each frame by its starting velocity, scaled by a factor that falls linearly
	/// from 1 to 0 over fTimeMax seconds. The car therefore coasts about v * fTimeMax / 2 before
	/// stopping; 20 units/s over 3 s gives about 30 units.
	/// </summary>
	private IEnumerator EndOFRace_MoveAI(AIVisual visual, Vector3 v3Velocity, float fTimeMax)
	{
		float fTime = Time.time;
		while (Time.time - fTime < fTimeMax)
		{
			visual.transform.localPosition += v3Velocity * Time.deltaTime * Mathf.Lerp(1f, 0f, (Time.time - fTime) / fTimeMax);
			yield return null;
		}
	}

    /**
    *Construct a list containing the new unlocked or gained element due to the cup win
    */
	private List<string> ChangesInPlayerStats(int nbPlayerStars, int nNbStarsWin)
	{
        // Builds the reward lines shown after a career race in a fixed slot order: next cup
        // unlocked, new player title, new car, then upgrades, with null where a slot has nothing.
        // The upgrade part may add several lines, one per upgrade level whose star threshold was
        // crossed. On the last race of a cup, it also marks the next cup unlocked in the save
        // data's array.
        GameContext context = GameSingleton.Instance.context;
		lwLangManager langMan = lwLangManager.GetInstance();
		SaveData sdata = context.GetSaveGame();

		int nPreviousCashLevel = 0;
		int nCupIndex = context.cupIdx;
		// nCupNumber is the 1-based number of the next cup: cup index 0 gives 2, and its unlock
		// flag sits at nCupNumber - 1.
		int nCupNumber = (nCupIndex + 1) + 1;
		int nCupRaceIndex = context.cupRaceIdx;
		bool bIsUnlockableReward = false;
		string strCupUnlocked = null;

		AssetHolder ah = AssetHolder.get();
		int nCupCount = ah.GetCupCount();
		int nSelectedCar = context.selectedCar;

        int nCarNumber = nCupNumber - 1;
		string strCar = null;
		string strBruitLevel = langMan.GetString("str_end_level");
        var listReward = new List<string>();

		bool[] pTabCups = sdata.careerData.CareerCupUnlock;

        // Check the Cup
        if (ah.GetCupConfig(nCupIndex).m_Races.Length - 1 == nCupRaceIndex)
        {
            // Rewards that unlock a cup or a car are only granted on the last race of the cup.
            bIsUnlockableReward = true;
        }
		// When the current cup is the last one, nCupNumber exceeds the cup count and the cup slot
		// is null.
		if (nCupNumber <= nCupCount)
		{
            if(!pTabCups[nCupNumber - 1] && bIsUnlockableReward)
            {
        		// Cup names use a two-digit number, so cup 2 reads str_menu_cup02.
        		strCupUnlocked = langMan.GetString("str_menu_cup" + string.Format("{0:00}", nCupNumber));
                listReward.Add(strCupUnlocked);
            }
            else
            {
                listReward.Add(null);
            }
		}
		else
		{
			listReward.Add(null);
		}
		
		//** Calcul des valeurs
		if (nCupRaceIndex == 0 && nCupIndex == 0)
		{
			// On the first race of the first cup the previous level is forced to -1, so level 0
			// counts as newly reached and a title line is added there.
			nPreviousCashLevel = -1;
		}
		else
		{
			nPreviousCashLevel = Mathf.FloorToInt(nbPlayerStars / 8f);
		}

		// Titles come every 8 stars: 15 stars plus 2 won moves from level 1 to level 2 and adds
		// str_menu_PlayerTitle2.
		int nNewStarCashLevel = Mathf.FloorToInt((nbPlayerStars + nNbStarsWin) / 8f);

		//** Check le Titre
		if (nPreviousCashLevel < nNewStarCashLevel)
		{
			string strTitle = langMan.GetString("str_menu_PlayerTitle" + nNewStarCashLevel);
            listReward.Add(strTitle);
		}
        else
        {
            listReward.Add(null);
        }

		//** Check la voiture
		if (nCupNumber % 2 == 0)
		{
			// A car is only considered for even cup numbers: nCupNumber 4 checks cup flag 2 and
			// car 3, which must be below CAR_COUNT and still locked.
			if (!pTabCups[nCupNumber - nCupNumber / 2] && bIsUnlockableReward && nCarNumber < GameContext.CAR_COUNT)
            {
                if (!sdata.carsData[nCarNumber].isCarUnlocked)
                {
                    strCar = langMan.GetString("str_menu_car" + nCarNumber);
                    listReward.Add(strCar);
                }
                else
                {
                    listReward.Add(null);
                }
			}
            else
            {
                listReward.Add(null);
            }
        }
        else
        {
            listReward.Add(null);
        }

		//** Check les autres ameliorations
        string strUpgrade = null;
        bool bCurrentEquipement = false;

        // Upgrades are checked only when stars were won and the player had fewer than 26 before.
        // Each upgrade type and level from 0 to 3 whose threshold lies within the gained range
        // adds a line made of the upgrade name, the level word and the level number.
        if (nNbStarsWin != 0 && nbPlayerStars < 26)
        {
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    if (IsUpgradeRewardable(context, nbPlayerStars, nNbStarsWin, nSelectedCar, i, j))
                    {
                        if (i == (int)Upgrades.BULL)
                            strUpgrade = langMan.GetString("str_menu_bullbar");
                        else if (i == (int)Upgrades.RIMS)
                            strUpgrade = langMan.GetString("str_menu_rims");
                        else if (i == (int)Upgrades.SPOILER)
                            strUpgrade = langMan.GetString("str_mnp_spoiler");
                        else if (i == (int)Upgrades.TURBO)
                            strUpgrade = langMan.GetString("str_menu_turbo");

                        if (strUpgrade != null)
                        {
                            bCurrentEquipement = true;
                            listReward.Add(strUpgrade + " - " + strBruitLevel + " " + j);
                        }
                    }
                }
            }
            if (!bCurrentEquipement)
            {
                listReward.Add(null);
            }
        }
        else
        {
            // strUpgrade is still null here, so this branch also adds a null slot.
            listReward.Add(strUpgrade);
        }

        // Check unlocking final !
        if (nCupNumber <= nCupCount && !pTabCups[nCupNumber - 1] && bIsUnlockableReward)
        {
            // Writes into the array held by the save data, so the unlock stays in that object; it
            // runs after the checks above, which still saw the cup as locked.
            pTabCups[nCupNumber - 1] = true;
        }
		return listReward;
	}

    /// <summary>
    /// True only when this race crosses the upgrade's star limit: with limit 10, 9 stars before and
    /// 2 won is true, while 10 before is false because the limit was already reached.
    /// </summary>
    private bool IsUpgradeRewardable(GameContext context, int nNbCurrentStar, int nNbStarAfterWin, int nCar, int nUpgrade, int nLevelUp)
    {
        int nLimit = context.GetStarCountForUpgradeUnlockable(nCar, nUpgrade, nLevelUp);
        if (nNbCurrentStar < nLimit && (nNbCurrentStar + nNbStarAfterWin) >= nLimit)
        {
            return true;
        }
        return false;
    }

    /////////////////////
    // Gestion Des etoiles
    private int EndOfRace_ComputeGoals()
    {
        // Stars are cumulative: star 2 counts only if star 1's goals pass, and star 3 only if star
        // 2's do. Returns -1 without a race config.
        if (m_race != null)
        {
            if (CheckStarGoals(m_race.Star1Goals))
			{
                if (CheckStarGoals(m_race.Star2Goals))
                {
                    if (CheckStarGoals(m_race.Star3Goals))
                    {
                        return 3;
                    }
                    else
                    {
                        return 2;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// All goals must pass, and checking stops at the first failure; a null array fails, while an
    /// empty one passes.
    /// </summary>
    private bool CheckStarGoals(Goal[] goals)
    {
		if (goals != null)
		{
            bool goal = true;

            foreach (Goal g in goals)
            {
                goal &= CheckGoalSucceeded(g);
                if (!goal)
                    break;
            }
            return goal;
        }
        return false;
    }

    /// <summary>
    /// Ranking, race time and crash goals are maxima, where lower is better; the cash, count and
    /// police goals are minima. RaceTime uses the player's finish time, found through its finishing
    /// position, and an unknown goal type fails.
    /// </summary>
    private bool CheckGoalSucceeded(Goal goal)
    {
        switch (goal.goal)
        {
            case RaceGoal.Ranking:
                return Ranking[0] <= goal.value;
            case RaceGoal.RaceTime:
                return ArrivalRaceTime[Ranking[0] - 1] <= goal.value;
            case RaceGoal.MaxCrashCount:
                return playerStats.CrashCount <= goal.value;
            case RaceGoal.TotalDriftCash:
                return playerStats.GetStats(Stats.Drift) >= goal.value;
            case RaceGoal.TotalJumpCash:
                return playerStats.GetStats(Stats.Jump) >= goal.value;
            case RaceGoal.TotalTruckCount:
                // Truck goals count trucks by dividing the truck cash stat by GameConfig's
                // truckCash.
                return playerStats.GetStats(Stats.Truck) / GameSingleton.Instance.config.truckCash >= goal.value;
            case RaceGoal.TotalSmokeCash:
                return playerStats.GetStats(Stats.Smoke) >= goal.value;
            case RaceGoal.TotalStickCash:
                return playerStats.GetStats(Stats.Stick) >= goal.value;
            case RaceGoal.TotalDodgeCash:
                return playerStats.GetStats(Stats.Dodge) >= goal.value;
            case RaceGoal.SingleDriftCash:
                return playerStats.GetStats(Stats.LongestDrift) >= goal.value;
            case RaceGoal.SingleJumpCash:
                return playerStats.GetStats(Stats.nRewardCount) >= goal.value;
            case RaceGoal.TotalCash:
                return playerStats.GetCashGain() >= goal.value;
            case RaceGoal.PoliceWithoutCrash:
                return playerStats.PoliceAvoidedCount >= goal.value;
            default:
                return false;
        }
    }

	/// <summary>
	/// Positions the camera for each countdown step in the player's local space: -1 at 5 units
	/// ahead, 3 at front-right, 2 at the right side, and 1 either 70 units ahead in editor mode or
	/// by handing control back to the follow cameras. Every move uses duration 0, so
	/// CameraChangeTargetPosition snaps to it. Without a follow camera nothing happens.
	/// </summary>
	private void CameraCountDown(int nCount)
	{
        if(m_CameraSmooth == null)
        {
            return;
        }
		
		Transform cameraT = m_CameraSmooth.transform;
		Transform playerT = playerObj.transform;

		Vector3 v3InitialPosition = Vector3.zero;
		Vector3 v3EndPosition = Vector3.zero;

		Vector3 v3Position = new Vector3(0f, 1.5f, 5.0f);
		Vector3 v3Position03 = new Vector3(2.2f, 1.5f, 3.7f);
		Vector3 v3Position02 = new Vector3(2.71f, 1.5f, -0.35f);
		Vector3 v3Position01 = new Vector3(0f, 4.0f, 70.0f);

		switch (nCount)
		{
		case -1:
			m_CameraSmooth.m_bCutScenePlaying = true;
			v3InitialPosition = cameraT.position;
			v3EndPosition = playerT.TransformPoint(v3Position);
			StartCoroutine(CameraChangeTargetPosition(v3InitialPosition, v3EndPosition, 0f));
			break;
		case 3:
			m_CameraSmooth.m_bCutScenePlaying = true;
			v3InitialPosition = cameraT.position;
			v3EndPosition = playerT.TransformPoint(v3Position03);
			StartCoroutine(CameraChangeTargetPosition(v3InitialPosition, v3EndPosition, 0f));
			break;
		case 2:
			m_CameraSmooth.m_bCutScenePlaying = true;
			v3InitialPosition = cameraT.position;
			v3EndPosition = playerT.TransformPoint(v3Position02);
			StartCoroutine(CameraChangeTargetPosition(v3InitialPosition, v3EndPosition, 0f));
			break;
		case 1:
            if(m_CZCamera.IsEditorMod)
            {
			    m_CameraSmooth.m_bCutScenePlaying = true;
			    v3InitialPosition = cameraT.position;
			    v3EndPosition = playerT.TransformPoint(v3Position01);
			    StartCoroutine(CameraChangeTargetPosition(v3InitialPosition, v3EndPosition, 0f));
            }
            else
            {
				// Outside editor mode, count 1 leaves cutscene mode, re-enables both camera
				// scripts and forces one update of each.
				m_CameraSmooth.m_bCutScenePlaying = false;
                m_CameraSmooth.enabled = true;
                m_CZCamera.CutScenePlaying = false;
                m_CZCamera.enabled = true;
                m_CZCamera.UpdateCamera();
                m_CameraSmooth.ComputeCamera(1.0f);
            }
			break;
		case 0:
			break;
		}
	}

	/// <summary>
	/// Moves the camera along a Slerp of the two positions, treated as vectors from the world
	/// origin, while looking at the player's centre of mass, then sets the end position exactly.
	/// With fDuration 0 the loop never runs, so the camera jumps to the end at once.
	/// </summary>
	private IEnumerator CameraChangeTargetPosition(Vector3 v3InitialPosition, Vector3 v3FinalPosition, float fDuration)
    {
		Transform cameraTransform = m_CameraSmooth.transform;
		float fTime = 0;
		while (fTime < fDuration)
		{
			cameraTransform.position = Vector3.Slerp(v3InitialPosition, v3FinalPosition, fTime / fDuration);
            cameraTransform.transform.LookAt(playerObj.GetComponent<lwCar_Control>().CenterOfMass, Vector3.up);
			fTime += Time.deltaTime;
			yield return null;
		}
		cameraTransform.position = v3FinalPosition;
        cameraTransform.transform.LookAt(playerObj.GetComponent<lwCar_Control>().CenterOfMass, Vector3.up);

		yield return null;
	}

    /// <summary>
    /// Returns 1 while no race config has been picked.
    /// </summary>
    public float GetTrafficFactor()
    {
        if (m_race != null)
        {
            return m_race.trafficFactor;
        }

        return 1f;
    }

    /// Called when player crash with something
    /// 
    /// trafficCar : Transform of the other GO to crash with.
    public void Crash(Transform playerTransform, Transform trafficCar, Vector3 contactPosition, Vector3 relativeVelocity, bool balanceEnergy)
    {
        // Starts at most one crash cutscene at a time and none once the race is over; a null
        // trafficCar selects the variant with no other rigidbody to rewind.
        if (!m_isPlayerExploding && phase != GameState.Phase.EndOfRace)
        {
            m_isPlayerExploding = true;
            if(trafficCar != null)
            {
                StartCoroutine(CrashCutScenePhysX(playerTransform, trafficCar, contactPosition, relativeVelocity, balanceEnergy));
            }
            else
            {
                StartCoroutine(CrashCutScenePhysX(playerTransform, contactPosition, relativeVelocity));
            }

        }
    }

    /// <summary>
    /// Crash cutscene without another body. It rewinds the player's rigidbody to the snapshot at
    /// index 2 of its previous-frame arrays, slows time, and keeps the camera beside the contact
    /// while the player car reports the replayed hit. After a fixed span of real time it fades to
    /// white, respawns the player at the spawn point taken at the start, fades back and restores
    /// time and the physics step.
    /// </summary>
    IEnumerator CrashCutScenePhysX(Transform playerTransform, Vector3 contactPosition, Vector3 relativeVelocity)
    {
        hud.m_StopAllRewardMessages = true;

        GameSingleton st = GameSingleton.Instance;
        GameContext ctx = st.context;

        Vector3 spawnPos;
        Quaternion spawnRot;
        st.dynamicRoad.GetValidSpawn(out spawnPos, out spawnRot);

        ctx.ScaleTime(0.1f);

        float previousPhysXStep = Time.fixedDeltaTime;
        // Scaling the fixed step by the time scale keeps the physics steps per real second
        // unchanged: 0.02 at scale 0.1 becomes 0.002. The original step is kept so it can be
        // restored at the end.
        Time.fixedDeltaTime *= Time.timeScale;

        float fWaited = 0;
        Rigidbody playerRb = playerTransform.gameObject.rigidbody;

        lwCar_Gameplay cargp = playerTransform.gameObject.GetComponent<lwCar_Gameplay>();

        cargp.bUsedInCutScene = true;
        cargp.m_DodgingCollider = null;

        PathPoint pLateralPosition = GameSingleton.Instance.dynamicRoad.PlayerPathPoint;
        
        // Unit vector along the road's left axis, pointing away from the contact's side: a contact
        // left of the player's path point gives the rightward direction. The camera sits 3 units
        // that way from the contact and rises from 1 to 3 units along the road normal.
        Vector3 LateralVector = -Mathf.Sign(Vector3.Dot((contactPosition - pLateralPosition.v3Position), pLateralPosition.v3Left)) * pLateralPosition.v3Left;

        m_CZCamera.CutScenePlaying = true;
        m_CameraSmooth.m_bCutScenePlaying = true;
        Vector3 camFrom = contactPosition + 3 *LateralVector + pLateralPosition.v3Normal;
        Vector3 camTo = contactPosition + 3 * LateralVector + pLateralPosition.v3Normal * 3;
        m_CameraObj.transform.position = camFrom;
        m_CameraObj.transform.LookAt(contactPosition, Vector3.up);

        playerRb.position = cargp.v3PrevFramePosition[2];
        playerRb.rotation = cargp.qPrevFrameRotation[2];
        playerRb.velocity = cargp.v3PrevFrameVelocity[2];
        playerRb.angularVelocity = cargp.v3PrevFrameAngularV[2];

        // One physics step runs with the rewound state before the player car starts seeking the
        // replayed hit.
        yield return new WaitForFixedUpdate();

        cargp.m_bIsSeekingReplayHit = true;

        GameObject explosion = null;
        GameObject SplinterPatricles = null;

        float firstCutscenePart = m_fCutSceneDuration * 0.5f;
        bool explosionTriggered = false;
        while (fWaited < m_fCutSceneDuration)
        {
            if (Time.timeScale != 0)
            {
                // Dividing by the time scale turns scaled frame time back into real time; while
                // the scale is 0 the count pauses.
                fWaited += Time.deltaTime / Time.timeScale;
            }


            // ratio passes 1 during the second half; Lerp clamps it, so the camera holds at camTo.
            float ratio = fWaited / firstCutscenePart;
            m_CameraObj.transform.position = Vector3.Lerp(camFrom, camTo, ratio);
            m_CameraObj.transform.LookAt(contactPosition, Vector3.up);

            // Next FixedUpdate will replay physX
            if (cargp.m_bReplayHit && !explosionTriggered)
            {
                //if hits a wall : hit position is at contact point 0 otherwise hit position is at the contact point.

                if (cargp.contacts != null)
                {
                    explosion = (GameObject)Instantiate(GameSingleton.Instance.assetHolder.ExplosionPrefab, cargp.contacts[0].point, Quaternion.identity);
                }
                else
                {
                    explosion = (GameObject)Instantiate(GameSingleton.Instance.assetHolder.ExplosionPrefab, contactPosition, Quaternion.identity);
                }
                SplinterPatricles = (GameObject)Instantiate(GameSingleton.Instance.assetHolder.SplinterPrefab, cargp.transform.position + cargp.transform.forward + cargp.transform.up, cargp.transform.rotation);

                if (cargp.isGrounded)
                {
                    // Torque grows with relative speed above 40: at 50 the impulse is 5000 about
                    // the car's local x axis, and below 40 it turns the other way.
                    float fTorquePower = 500.0f * (relativeVelocity.magnitude - 40);
                    playerRb.AddForce(-playerRb.velocity, ForceMode.Impulse); // Don't roll too fast side way
                    playerRb.AddTorque(playerRb.transform.TransformDirection(new Vector3(fTorquePower, 0, 0)), ForceMode.Impulse);
                }

                ctx.ScaleTime(0.05f);
                Time.fixedDeltaTime = previousPhysXStep * Time.timeScale;

                // Leaves at least one real second of cutscene after the hit: with the default 2.5
                // s and 2.0 s already passed, fWaited drops to 1.5.
                fWaited = Mathf.Min(m_fCutSceneDuration - 1, fWaited);

                lwCar_FX carfx = playerTransform.gameObject.GetComponent<lwCar_FX>();
                if (carfx != null)
                {
                    carfx.PlaySFX(CLIP.SLOW_MOTION);
                }
                explosionTriggered = true;
            }

            yield return null;
        }
        // Time is frozen during each fade and set to 0.1 between them, so the respawn happens with
        // time still slowed.
        ctx.ScaleTime(0.0f);
        yield return StartCoroutine(hud.FadeOut(m_fRespawnFadeDuration, Color.white));
        ctx.ScaleTime(0.1f); 
        cargp.Respawn(spawnPos, spawnRot);
        GameSingleton.Instance.trafficManager.PlayerRespawned();        
        // One fixed step passes after the respawn before the replay flags are cleared and the
        // velocities zeroed.
        yield return new WaitForFixedUpdate();


        // Replay off !
        cargp.m_bReplayHit = false;
        cargp.m_bIsSeekingReplayHit = false;
        cargp.bUsedInCutScene = false;
        cargp.m_ReplayRigidbody = null;

        playerRb.velocity = Vector3.zero;
        playerRb.angularVelocity = Vector3.zero;

        // End of the cutscene, wait for fade in and disactivate the player on replay.
        m_isPlayerExploding = false;
        m_CZCamera.CutScenePlaying = false;
        m_CameraSmooth.m_bCutScenePlaying = false;

        // Last explosion destroy
        if (explosion != null)
        {
            Destroy(explosion);
        }
        if (SplinterPatricles != null)
        {
            Destroy(SplinterPatricles);
        }

        ctx.ScaleTime(0.0f);
        yield return StartCoroutine(hud.FadeIn(m_fRespawnFadeDuration, Color.white));
        ctx.ScaleTime(0.1f);

        // Normal time and the saved fixed step return together after the fade-in.
        ctx.ScaleTime(1.0f);
        Time.fixedDeltaTime = previousPhysXStep;

        // If GameContext reports a pause, the HUD pause is applied again now that time has been
        // set back to 1.
        if (GameContext.isPaused)
        {
            hud.Pause();
        }

        hud.m_StopAllRewardMessages = false;
    }

    /// New CutScene implementation
    ///  Player continue on replay
    ///  Other Car disactivate physX processing
    IEnumerator CrashCutScenePhysX(Transform playerTransform, Transform cutSceneObj, Vector3 contactPosition, Vector3 relativeVelocity, bool balanceEnergy)
    {
        // Both bodies are rewound to their index-2 snapshots. The other body gets gravity, extra
        // drag and optionally a new mass, and any Joint on it is linked to the free cutscene body.
        // Its wheels keep turning at its pre-crash speed, and its lights go off at the hit.
        // Everything changed on the other body is restored after the respawn, the mass last, and
        // its cutscene flag is cleared.
        hud.m_StopAllRewardMessages = true;

        GameContext ctx = GameSingleton.Instance.context;
        ctx.ScaleTime(0.1f);

        float previousPhysXStep = Time.fixedDeltaTime;
        Time.fixedDeltaTime *= Time.timeScale;

        Vector3 spawnPos;
        Quaternion spawnRot;
        GameSingleton.Instance.dynamicRoad.GetValidSpawn(out spawnPos, out spawnRot);

        float fWaited = 0;
        Rigidbody playerRb = playerTransform.gameObject.rigidbody;
        Rigidbody otherRb = cutSceneObj.gameObject.rigidbody;


        lwCar_Gameplay cargp = playerTransform.gameObject.GetComponent<lwCar_Gameplay>();


        cargp.bUsedInCutScene = true;
        // The player car is given the other rigidbody for the replay.
        cargp.m_ReplayRigidbody = otherRb;


        // The other object must implement ICutSceneable; its snapshot arrays supply the rewind
        // state.
        ICutSceneable cutSceneable = (ICutSceneable)cutSceneObj.GetComponent(typeof(ICutSceneable));

        PathPoint pLateralPosition = GameSingleton.Instance.dynamicRoad.PlayerPathPoint;

        Vector3 LateralVector = -Mathf.Sign(Vector3.Dot((contactPosition - pLateralPosition.v3Position), pLateralPosition.v3Left)) * pLateralPosition.v3Left;

        m_CZCamera.CutScenePlaying = true;
        m_CameraSmooth.m_bCutScenePlaying = true;
        Vector3 camFrom = contactPosition + 2*LateralVector + pLateralPosition.v3Normal;
        Vector3 camTo = contactPosition + 2 * LateralVector + pLateralPosition.v3Normal * 3;
        m_CameraObj.transform.position = camFrom;
        m_CameraObj.transform.LookAt(contactPosition, Vector3.up);

        playerRb.position = cargp.v3PrevFramePosition[2];
        playerRb.rotation = cargp.qPrevFrameRotation[2];
        playerRb.velocity = cargp.v3PrevFrameVelocity[2];
        playerRb.angularVelocity = cargp.v3PrevFrameAngularV[2];

        float otherOldMass = otherRb.mass;

        otherRb.position = cutSceneable.v3PrevFramePosition[2];
        otherRb.rotation = cutSceneable.qPrevFrameRotation[2];
        otherRb.velocity = cutSceneable.v3PrevFrameVelocity[2];
        otherRb.angularVelocity = cutSceneable.v3PrevFrameAngularV[2];

        float fOtherSpeed = cutSceneable.v3PrevFrameVelocity[2].magnitude;

        bool otherOrigUseGravity = otherRb.useGravity;
        otherRb.useGravity = true;
        Joint joint = cutSceneObj.gameObject.GetComponent<Joint>();
        // The joint's connected body becomes m_CutsceneMass, placed and moving like the jointed
        // object; after the respawn the connected body is set to null and the mass object is
        // reset.
        if (joint)
        {
            m_CutsceneMass.transform.position = joint.transform.position;
            m_CutsceneMass.transform.rotation = joint.transform.rotation;
            m_CutsceneMass.rigidbody.velocity = otherRb.velocity;
            m_CutsceneMass.rigidbody.angularVelocity = otherRb.angularVelocity;
            joint.connectedBody = m_CutsceneMass.rigidbody;
        }

        float otherOrigDrag = otherRb.drag;
        float otherOrigAngularDrag = otherRb.angularDrag;
        // Drag 0.5 and angular drag 10 damp the other body during the replay; the original values
        // come back after the respawn.
        otherRb.drag = 0.5f;
        otherRb.angularDrag = 10f;
        // Only applied when balanceEnergy is set; the mass returns to otherOldMass near the end.
        if (balanceEnergy && otherRb.velocity.sqrMagnitude > 0f)
        {
            // This sets the other body's mass so its kinetic energy is a quarter of the player's,
            // using m_other = v_p² * m_p / (4 * v_o²). An other body at zero speed keeps its mass.
            otherRb.mass = playerRb.velocity.sqrMagnitude * playerRb.mass / (otherRb.velocity.sqrMagnitude * 4);
        }


        yield return new WaitForFixedUpdate();

        cargp.m_bIsSeekingReplayHit = true;

        GameObject explosion = null;
        GameObject SplinterPatricles = null;


        float firstCutscenePart = m_fCutSceneDuration * 0.5f;
        bool explosionTriggered = false;
        while (fWaited < m_fCutSceneDuration)
        {
            if (Time.timeScale != 0)
            {
                fWaited += Time.deltaTime / Time.timeScale;
            }


            float ratio = fWaited / firstCutscenePart;
            m_CameraObj.transform.position = Vector3.Lerp(camFrom, camTo, ratio);
            m_CameraObj.transform.LookAt(contactPosition, Vector3.up);

            // Next FixedUpdate will replay physX
            if (cargp.m_bReplayHit && !explosionTriggered)
            {
                foreach (TrafficVisual visual in cutSceneObj.GetComponents<TrafficVisual>())
                {
                    visual.SetHeadLights(false);
                    visual.SetTailLights(false);
                }

                //if hits a wall : hit position is at contact point 0 otherwise hit position is at the contact point.
                
                if (cargp.contacts != null)
                {
                    explosion = (GameObject)Instantiate(GameSingleton.Instance.assetHolder.ExplosionPrefab, cargp.contacts[0].point, Quaternion.identity);                    
                }
                else
                {
				    explosion = (GameObject)Instantiate(GameSingleton.Instance.assetHolder.ExplosionPrefab, contactPosition, Quaternion.identity);
                }
                SplinterPatricles = (GameObject)Instantiate(GameSingleton.Instance.assetHolder.SplinterPrefab, cargp.transform.position + cargp.transform.forward + cargp.transform.up, cargp.transform.rotation);

                if (cargp.isGrounded)
				{
					// Unlike the wall variant, the player's velocity is not cancelled before the
					// torque.
					float fTorquePower = 500f * (relativeVelocity.magnitude - 40);
					playerRb.AddTorque(playerRb.transform.TransformDirection(new Vector3(fTorquePower, 0, 0)), ForceMode.Impulse);
				}
				
                ctx.ScaleTime(0.05f);
                Time.fixedDeltaTime = previousPhysXStep * Time.timeScale;
                fWaited = Mathf.Min(m_fCutSceneDuration - 1, fWaited);

                lwCar_FX carfx = playerTransform.gameObject.GetComponent<lwCar_FX>();
                if(carfx != null)
                {
                    carfx.PlaySFX(CLIP.SLOW_MOTION);
                }

                explosionTriggered = true;
            }

            // Runs on every frame of the cutscene, not only after the hit.
            foreach (TrafficVisual visual in cutSceneObj.GetComponents<TrafficVisual>())
            {
                visual.UpdateWheelsRotation(fOtherSpeed, 0.0f);
            }

            yield return null;
        }
        ctx.ScaleTime(0.0f);
        yield return StartCoroutine(hud.FadeOut(m_fRespawnFadeDuration, Color.white));

        ctx.ScaleTime(0.1f);

        cargp.Respawn(spawnPos, spawnRot);
        GameSingleton.Instance.trafficManager.PlayerRespawned();

        if (joint)
        {
            m_CutsceneMass.transform.position = Vector3.zero;
            m_CutsceneMass.transform.rotation = Quaternion.identity;
            m_CutsceneMass.rigidbody.velocity = Vector3.zero;
            m_CutsceneMass.rigidbody.angularVelocity = Vector3.zero;
            joint.connectedBody = null;
        }
        otherRb.useGravity = otherOrigUseGravity;
        otherRb.drag = otherOrigDrag;
        otherRb.angularDrag = otherOrigAngularDrag;
        yield return new WaitForFixedUpdate();


        // Replay off !
        cargp.m_bReplayHit = false;
        cargp.m_bIsSeekingReplayHit = false;
        cargp.bUsedInCutScene = false;
        cargp.m_ReplayRigidbody = null;

        playerRb.velocity = Vector3.zero;
        playerRb.angularVelocity = Vector3.zero;

        // End of the cutscene, wait for fade in and disactivate the player on replay.
        m_isPlayerExploding = false;
        m_CZCamera.CutScenePlaying = false;
        m_CameraSmooth.m_bCutScenePlaying = false;

        // Last explosion destroy
        if (explosion != null)
        {
            Destroy(explosion);
        }
        if (SplinterPatricles != null)
        {
            Destroy(SplinterPatricles);
        }

        otherRb.mass = otherOldMass;

		// This clears the other object's cutscene flag, which this method does not set.
		cutSceneable.bUsedInCutScene = false;

		ctx.ScaleTime(0.0f);
        yield return StartCoroutine(hud.FadeIn(m_fRespawnFadeDuration, Color.white));

        ctx.ScaleTime(1.0f);
        Time.fixedDeltaTime = previousPhysXStep;

        // The pause is not reapplied while the loaded level is the one named Loading.
        if (GameContext.isPaused && !(Application.loadedLevelName == "Loading"))
        {
            hud.Pause();
        }

        hud.m_StopAllRewardMessages = false;
    }

    /// Go back to the menu
    private void GoBackToMenuOnDisconnection()
    {
        // Skipped during EndOfRace. Otherwise every coroutine of this component stops, including
        // any crash cutscene, before the network data is destroyed and the menu is loaded.
        if (phase != Phase.EndOfRace)
        {
            GameContext context = GameSingleton.Instance.context;
            StopAllCoroutines();

            context.DestroyConcurrentData();
            context.DestroyNetworkObject();
            context.bIsInDeconnection = true;

            context.Application_LoadLevel("menu");
            Screen.showCursor = true;
        }
    }

    /// <summary>
    /// Unity network callback for a player leaving this server; both this callback and
    /// OnDisconnectedFromServer lead back to the menu.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer player)
    {
        GoBackToMenuOnDisconnection();
    }

    // On Disconnect
    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        GoBackToMenuOnDisconnection();
    }
}
