//--------------------------------------------------
// Crazy Cars
//
// GameContext.cs
//
//
// A Game context object wich is to be attached to its own gameobject and maintain
// game related informations such as game mode, cars press info...
// 
//--------------------------------------------------

using UnityEngine;

/// <summary>
/// Unity component that holds the game session state: network opponents, the race selection, audio
/// routing, and the loaded SaveData that the getters and setters below read and write. Most setters
/// change m_GameSave in memory and then call WriteSaveData, which groups the changes into one
/// delayed write. Start must have loaded the save before any member that touches m_GameSave is
/// used; otherwise those members hit a null reference.
/// </summary>
[AddComponentMenu("Crazy Cars/Core/Game Context")]
public class GameContext : MonoBehaviour
{
	/// <summary>
	/// Indices into m_bgmAudioSourceArray. That array comes from GetComponents on the listener's
	/// object, so these indices follow the component order there.
	/// </summary>
	public const int AUDIOSRC_AMB = 0;
	public const int AUDIOSRC_SFX = 1;
	public const int CAR_COUNT = 5;
	public const int UPGRADE_COUNT = 4;
	public const int LEVEL_COUNT = 4;
	public const int STICKER_COUNT = 5;
	/// <summary>
	/// Set by SetFreemiumVersion and read by IsCarLockedInFreemium.
	/// </summary>
	public static bool FREEMIUM_VERSION = false;
	/// <summary>
	/// When set, IsCupUnlockable and IsUpgradeUnlockable return true without checking stars.
	/// </summary>
	public bool m_bUnlockCheat = false;
	public static bool s_bOneLanguageOnly = false;
	public static int s_nLanguageOnlyIndex = 0;
	public bool bShowMph = false;
	
	public int nNetPlayerId = -1;
	public bool m_bIsFirstStartMenu = true;
	public static bool NET_USE_MULTIPLAYERS     = true;
	public static bool NET_USE_MULTICLIENTS     = true;
    public static bool NET_USE_LOCALCONNECT     = false;
	
	public static bool NET_USE_DEBUG_LOG        = false;
	private static string sNetDebugLog = string.Empty;
	/// <summary>
	/// The setter does not replace the text. Each assignment appends the value and a newline, so
	/// "NetDebugLog = x" adds one line. DestroyNetworkObject empties the log.
	/// </summary>
	public static string NetDebugLog { get { return sNetDebugLog;} set{ sNetDebugLog = sNetDebugLog+value+"\n" ;}}
	
	/// <summary>
	/// One record per opponent in a networked race. An id of -1 means the opponent's data has not
	/// been received yet, which AreAllCarInfosReceived checks.
	/// </summary>
	public struct ConcurrentData
	{
		public int nId;
		public int nCarId;
		public int nColorId;
		public int nStickerId;
		public int nTurboId;
		public int nSpoilerId;
		public int nBullbarsId;
		public int nRimsId;
		
		public bool bIsReady;
		
		// data members for the visualisation script associated to this car
		public GameObject visualObj;
		
		/// <summary>
		/// Sets every id to -1, clears the ready flag and drops the visual object reference, which
		/// puts the entry back in the not-received state.
		/// </summary>
		public void	Reset()
		{
			nId				= -1;
			nCarId			= -1;
			nColorId		= -1;
			nStickerId		= -1;
			nTurboId		= -1;
			nSpoilerId		= -1;
			nBullbarsId		= -1;
			nRimsId			= -1;
			bIsReady		= false;
			visualObj = null;
		}
	}
	
	/// <summary>
	/// ResetConcurrentData, AreAllCarInfosReceived and AreAllOthersReady only look at the first
	/// nOtherCount entries, so the array may be longer than the live count.
	/// </summary>
	public ConcurrentData[]	others;
	public int nOtherCount = 0;
	public NetRcpMsg			netRcpMsg;
	public GameObject			NetworkPrefabInstance;
	
	public bool bIsInDeconnection = false;
		
	/// <summary>
	/// Static, so the pause state can be read without a reference to this component. Only
	/// TogglePause changes it, through the private setter.
	/// </summary>
	private static bool m_bIsPaused = false;
	
	public static bool isPaused
	{
		get { return m_bIsPaused; }
		private set { m_bIsPaused = value; } 
	}

	/// <summary>
	/// Sets the flag, then freezes or resumes game time. In Multi mode the flag still changes but
	/// the time scale stays as it is.
	/// </summary>
	public void TogglePause(bool bPause)
	{
		GameContext.isPaused = bPause;
		ScaleTime(bPause ? 0 : 1);
	}
	
	/// <summary>
	/// Time.timeScale is left untouched in Multi race mode, so a networked race keeps advancing
	/// when paused or slowed.
	/// </summary>
	public void ScaleTime(float timescale)
	{
		if(raceMode != RaceMode.Multi)
		{
			Time.timeScale = timescale;
		}
	}
	
	public RaceMode	raceMode		= RaceMode.FreeRun;
	public int		selectedRace	= -1;

	public int		cupIdx			= -1;
	public int		cupRaceIdx		= -1;
	public int		lapCount		= 1;

	public bool m_bGetToCorrectRaceMenu = false;

	private AudioSource[] m_bgmAudioSourceArray;

	/**
	 * @brief		Active Audio Listener. Initialized when a level is loaded.
	 * @sa			AudioListener
	 * */
	public AudioListener audioListener
	{
		get; private set;
	}
	
	private bool m_bIsMicromachine;
	
	public int[]	carOptions;
	
	public float	cashMoney;
	
	private lwLangManager m_langManager;
	
	/// <summary>
	/// Resets only the live entries and does nothing when the array is null.
	/// </summary>
	public void	ResetConcurrentData()
	{
		if(others != null)
		{
			for(int k=0; k<nOtherCount; ++k)
				others[k].Reset();
		}
	}
	
	/// <summary>
	/// Returns false when the array is null, and true when it exists but nOtherCount is 0.
	/// Otherwise it returns true only if no live entry still has the -1 id set by Reset.
	/// </summary>
	public bool	AreAllCarInfosReceived()
	{
		if(others != null)
		{
			for(int k=0; k<nOtherCount; ++k)
				if(others[k].nId < 0) return false;
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same null and zero-count behaviour as AreAllCarInfosReceived, but it checks the ready flag
	/// instead of the id.
	/// </summary>
	public bool	AreAllOthersReady()
	{
		if(others != null)
		{
			for(int k=0; k<nOtherCount; ++k)
				if(false == others[k].bIsReady) return false;
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Clears the visual references over the whole array length, not only the live entries, then
	/// drops the array and resets the count. The visual objects themselves are not destroyed here.
	/// </summary>
	public void DestroyConcurrentData()
	{
		if(others != null)
		{
			int	count = others.Length;
			
			for(int k=0; k<count; ++k)
			{
                others[k].visualObj = null;
			}
		}
		
		others = null;
		
		nOtherCount = 0;
	}
	
	/// <summary>
	/// Does nothing when no network instance is held. The references are cleared before Disconnect
	/// and Destroy. The object must carry a UDPConnection, or the Disconnect call fails on null.
	/// </summary>
	public void DestroyNetworkObject()
	{
		GameObject networkObj = this.NetworkPrefabInstance;
		
		if(networkObj != null)
		{
			networkObj.transform.parent = null;
			
			this.NetworkPrefabInstance = null;
			
			this.netRcpMsg = null;
			
			UDPConnection	netUDPCon = networkObj.GetComponent <UDPConnection> (); 
			
			netUDPCon.Disconnect();
			
            // Unity destroys the object at the end of the frame. The debug log is emptied straight
            // after the call.
            Destroy (networkObj);
			
			sNetDebugLog = string.Empty;
		}
	}
	#region Race params	
	#endregion
	
	#region LevelLoader
	private LevelLoader m_levelLoader;
	#endregion
	
	#region Selection cars and Upgrades
	/// <summary>
	/// Reads and writes the save's current car. The in-memory value changes for any new value, but
	/// a save is queued only when the new car is unlocked. A locked choice can still be written by
	/// a later save; in that case EnsureNextFrameSave swaps in an unlocked car before writing.
	/// </summary>
	public int		selectedCar
	{
		get { return m_GameSave.playerData.CurrentCar; }
		set
		{
			if( m_GameSave.playerData.CurrentCar != value )
			{
				m_GameSave.playerData.CurrentCar = value;
				if( IsCarUnlocked( value ) )
				{
					WriteSaveData();
				}
			}
		}
	}
	
	/// <summary>
	/// Built lazily by GetStarCountForUpgradeUnlockable from the game config, then kept for the
	/// component's lifetime.
	/// </summary>
	private UpgradeConfig[][] m_AllUpgradeCfg = null;
	
	private bool m_raceFree = false;
	
	public bool IsRaceFree
	{
		get { return m_raceFree;}
		set { m_raceFree = value;}
	}
	#endregion

	#region Unity Events
	/// <summary>
	/// Loads the settings and texts and registers OnLanguageChange here, before Start, so they are
	/// in place when InitSaveData switches the language.
	/// </summary>
	void Awake()
	{
		m_levelLoader = gameObject.AddComponent<LevelLoader>();

		// Init lang before loading save data
		string szEncrypText = lwTools.LoadEncryptedTextFile("Settings");
		lwBuildSettings.LoadInitSettings(szEncrypText);
		m_langManager = lwLangManager.GetInstance();
		m_langManager.AddTextFile("Texts/Texts");
		m_langManager.AddLanguageChangedDelegate(OnLanguageChange);
	}
	
	/// <summary>
	/// Runs as a coroutine. It polls once per frame until the save exists. If SaveLoad.Load gives
	/// null, the loop never ends and the camera mode and language setup below never run.
	/// </summary>
	System.Collections.IEnumerator Start()
	{
		// The save is read here, once GameSingleton.Instance is set, since the default save needs the
		// AssetHolder. The camera mode and language checks below read m_GameSave.
		InitSaveData();
		while(!IsSaveDataLoaded())
			yield return new WaitForEndOfFrame();
		
		// True only when exactly one language is available.
		s_bOneLanguageOnly = (m_langManager.GetLanguageCount() == 1);
		
		// CameraModeInit writes the stored camera mode back unchanged, which also queues a save.
		CameraModeInit();
		
		// Refreshes bShowMph for the language the save selected.
		OnLanguageChange();
	}
	
	void OnDestroy()
	{
		audioListener				= null;

		m_bgmAudioSourceArray = null;
	}
		
	/// <summary>
	/// On each scene load, clears the screen buffers to black and looks up the listener again,
	/// because the cached listener and its sources may have gone away with the previous scene.
	/// </summary>
	void OnLevelWasLoaded(int level)
	{
		GL.Clear(true, true, Color.black);
		InitializeAudioListener();
	}
	#endregion

	/// <summary>
	/// bShowMph is true only when the current language name is exactly "EN".
	/// </summary>
	void	OnLanguageChange()
	{
		bShowMph = lwLangManager.GetInstance().GetCurrentLanguageName() == "EN";
	}
	
	#region Audio functions

	/// <summary>
	/// Finds an active AudioListener and takes every AudioSource on the same object. Slot 0 is used
	/// for music and slot 1 for effects. Music volume is set from the save here without the
	/// m_fMaxClampBgm factor that PlayAmbiance and SetMusicVolume apply. SetSfxVolume, called with
	/// its default saving, queues a write.
	/// </summary>
	void InitializeAudioListener()
	{
		audioListener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
		
		if( audioListener )
		{
			m_bgmAudioSourceArray = audioListener.GetComponents<AudioSource>();
			//current one bgm because now only 1 bgm to be looped for all scene
			AudioSource audioSrc = GetAudioSource(AUDIOSRC_AMB);
			if(audioSrc != null)
			{
                audioSrc.volume = m_GameSave.optionData.fBgmVolume;
			}
			SetSfxVolume(m_GameSave.optionData.fSfxVolume);
		}
	}

	/// <summary>
	/// Returns null instead of throwing when the array is missing or too short, for example index 1
	/// on an object with only one source.
	/// </summary>
	public	AudioSource	GetAudioSource( int nNumAudioSource )
	{
		if(m_bgmAudioSourceArray != null && m_bgmAudioSourceArray.Length>nNumAudioSource)
			return m_bgmAudioSourceArray[nNumAudioSource];
		else 
			return null;
	}
	
	/// <summary>
	/// Factor applied to the music source after the saved volume, so a saved volume of 1 plays at
	/// 0.6.
	/// </summary>
	private float m_fMaxClampBgm = 0.6f;
	
	/// <summary>
	/// Null clips are ignored. If no listener is cached, the lookup is tried once more before
	/// giving up.
	/// </summary>
	public void PlayAmbiance(AudioClip clip)
	{
		if(clip == null)
		{
			return;
		}
		
		if(!audioListener)
		{
			InitializeAudioListener();
		}
		
		if(!audioListener)
		{
			Debug.LogError("AudioListener not found !!!");
			return;
		}
		
		AudioSource audioSrc = GetAudioSource(GameContext.AUDIOSRC_AMB);
		
		if(audioSrc != null)
		{
			// A call with the clip that is already playing does nothing, so calling again does not
			// restart the music.
			if(audioSrc.clip != clip || !audioSrc.isPlaying)
			{
				// Music ignores AudioListener.volume, which SetSfxVolume uses as the effects
				// volume. The music level comes only from the saved BGM volume times
				// m_fMaxClampBgm, for example 0.5 * 0.6 = 0.3.
				audioSrc.ignoreListenerVolume = true;
				audioSrc.Stop();
				audioSrc.clip		= clip;
				audioSrc.loop		= true;
				audioSrc.volume 	= m_GameSave.optionData.fBgmVolume;
				audioSrc.volume    *= m_fMaxClampBgm;
				audioSrc.Play();
			}
		}
		else
		{
			Debug.LogError("audioSrc not set !!!");
		}
	}

	/// <summary>
	/// Stops the music and sets its source volume to 0. The saved volume is kept, so the next
	/// PlayAmbiance restores it.
	/// </summary>
	public void 	StopAmbiance()
	{
		AudioSource audioSrc = GetAudioSource(GameContext.AUDIOSRC_AMB);
        if (audioSrc)
        {
            audioSrc.Stop();
            audioSrc.volume = 0.0f;
        }
        else
		{
			Debug.Log("audioSrc not set !!!");
		}
	}
	
	public void SetMusicVolume(float fVolume)
	{
		SetMusicVolume(fVolume, true);
	}
	
	/// <summary>
	/// Saves the clamped value without the factor, and plays the value with the factor. For
	/// example, 1.2 is clamped to 1, saved as 1, and plays at 0.6. Without a music source nothing
	/// is saved either.
	/// </summary>
	public void SetMusicVolume(float fVolume, bool bSave)
	{
		AudioSource audioSrc = GetAudioSource(GameContext.AUDIOSRC_AMB);
		if(audioSrc != null)
		{
			audioSrc.volume = Mathf.Clamp01(fVolume);
			if(bSave)
			{
				m_GameSave.optionData.fBgmVolume = audioSrc.volume;
				WriteSaveData();
			}
			audioSrc.volume *= m_fMaxClampBgm;
		}
		else
		{
			Debug.Log("audioSrc not set !!!");
		}
	}
	
	/// <summary>
	/// Looks up the clip in the AssetHolder table by the enum's integer value.
	/// </summary>
	public	void	PlaySFX(SFX sfx)
	{
		PlaySFX(AssetHolder.get().GetSFX((int) sfx));
	}
	
	/// <summary>
	/// Uses the single effects source and drops the request while that source is still playing, so
	/// only one such effect sounds at a time. PlayOneShotSFX goes through PlayOneShot instead.
	/// </summary>
	public	void	PlaySFX(AudioClip clip)
	{
		if(clip != null)
		{
			AudioSource	source = GetAudioSource(GameContext.AUDIOSRC_SFX);
			
			if(source != null && !source.isPlaying)
			{
				source.clip	= clip;
				source.loop	= false;
				source.volume	= AudioListener.volume;
				source.Play();
			}
		}
	}
	
	public	void	PlayOneShotSFX(SFX sfx)
	{
		PlayOneShotSFX(sfx, 1.0f);
	}
	
	public	void	PlayOneShotSFX(SFX sfx, float fPitch)
	{
		PlayOneShotSFX(sfx, fPitch, 1.0f);
	}
		
	public	void	PlayOneShotSFX(SFX sfx, float fPitch, float fVolume)
	{
		PlayOneShotSFX(AssetHolder.get().GetSFX((int) sfx), fPitch, fVolume);
	}
	
	/// <summary>
	/// Sets pitch and volume on the shared effects source before PlayOneShot. A null clip or a
	/// missing source is ignored.
	/// </summary>
	public	void	PlayOneShotSFX(AudioClip clip, float fPitch, float fVolume)
	{
		if(clip != null)
		{
			AudioSource	source = GetAudioSource(GameContext.AUDIOSRC_SFX);
			
			if(source != null)
			{
				source.pitch = fPitch;
				source.volume = fVolume;
				source.PlayOneShot(clip);
			}
		}
	}
	
	public void SetSfxVolume(float fVolume)
	{
		SetSfxVolume(fVolume, true);
	}
	
	/// <summary>
	/// The effects volume is the global AudioListener.volume, clamped to 0..1. With bSave set, the
	/// value is stored and a save is queued.
	/// </summary>
	public void SetSfxVolume(float fVolume, bool bSave)
	{
		AudioListener.volume = Mathf.Clamp01(fVolume);
		if(bSave)
		{
			m_GameSave.optionData.fSfxVolume = AudioListener.volume;
			WriteSaveData();
		}
	}
	
	/// <summary>
	/// Scales both volumes from the saved values without saving them. For example, ratio 0.5 with a
	/// saved BGM of 0.8 gives music 0.4 times m_fMaxClampBgm, which is 0.24. A ratio of 1 restores
	/// the saved levels.
	/// </summary>
	public void SetVolumeRatio(float fRatio)
	{
		SetMusicVolume(fRatio * m_GameSave.optionData.fBgmVolume, false);
		SetSfxVolume(fRatio * m_GameSave.optionData.fSfxVolume, false);
	}
	#endregion
	
	/// <summary>
	/// Copies the saved camera mode into the field and writes it back unchanged, which queues a
	/// save.
	/// </summary>
	private void CameraModeInit()
	{
		m_bIsMicromachine = m_GameSave.optionData.bIsMicromachine;
		SetIsMicromachine(m_bIsMicromachine);
	}
	
	public bool GetIsMicromachine()
	{
		return m_GameSave.optionData.bIsMicromachine;
	}
	
	public void	SetIsMicromachine(bool bIsMicromachine)
	{
		m_GameSave.optionData.bIsMicromachine = bIsMicromachine;
		WriteSaveData();
	}
	
	public bool IsCupUnlocked(int nIdx)
	{
		return m_GameSave.careerData.CareerCupUnlock[nIdx];
	}
	
	/// <summary>
	/// When the loader exists, stores the target name in it and opens the "Loading" scene instead.
	/// Otherwise it loads the target scene directly.
	/// </summary>
	public void Application_LoadLevel(string sName)
	{
		if(m_levelLoader)
		{
			m_levelLoader.levelName = sName; 
			Application.LoadLevel("Loading");
		}
		else
			Application.LoadLevel(sName);
	}
	
	#region Save datas
	private SaveData m_GameSave;
	
	private bool m_bIsGameSaveDirty;

	/// <summary>
	/// SaveLoad.Load supplies the save, and the stored language is applied right away.
	/// </summary>
	public void InitSaveData()
	{
		m_GameSave = SaveLoad.Load();
		lwLangManager.GetInstance().ChangeCurrentLanguage(m_GameSave.playerData.LangId);
	}

	public bool IsSaveDataLoaded()
	{
		return (m_GameSave != null);
	}
	
	/// <summary>
	/// Groups saves. The first call starts EnsureNextFrameSave, and any later call made while it
	/// waits does nothing, because the coroutine writes the whole current state when it finishes.
	/// </summary>
	private void WriteSaveData()
	{
		if( !m_bIsGameSaveDirty )
			StartCoroutine( EnsureNextFrameSave() );
	}
	/// <summary>
	/// StartCoroutine runs this up to the first yield immediately, so the dirty flag is set before
	/// WriteSaveData returns. WaitForSeconds follows scaled time, so while Time.timeScale is 0 the
	/// write waits until play resumes.
	/// </summary>
	System.Collections.IEnumerator EnsureNextFrameSave()
	{
		m_bIsGameSaveDirty = true;

		yield return new WaitForSeconds(2.0f);

		// Savefix	after a while we force the current selected car to be a correct one
		int	validCar = EnsureCurrentCarValidity();

		int selectedCar = m_GameSave.playerData.CurrentCar;
		
		// If the selected car is locked, for example car 3, the file is written with the unlocked
		// car and car 3 is then put back in memory. The session keeps its choice, but the written
		// save holds the unlocked car.
		if(selectedCar != validCar)
		{
			m_GameSave.playerData.CurrentCar = validCar;
			SaveLoad.Save(m_GameSave);
			m_GameSave.playerData.CurrentCar = selectedCar;
		}
		else
		{
			SaveLoad.Save(m_GameSave);
		}

		m_bIsGameSaveDirty = false;
	}
	
	/// <summary>
	/// Returns the current car if it is unlocked. Otherwise it counts down from the car count minus
	/// one and returns the highest-indexed unlocked car. At least one car must be unlocked;
	/// otherwise the index drops below 0 and the array lookup throws.
	/// </summary>
	private int EnsureCurrentCarValidity()
	{
		int nCarCount = AssetHolder.get().GetCarCount();
		
		if(!IsCarUnlocked(m_GameSave.playerData.CurrentCar))
		{
			int	tryCount = nCarCount-1;
			
			while( !IsCarUnlocked(tryCount) )
				tryCount --;

			return tryCount;
		}
		return m_GameSave.playerData.CurrentCar;
	}
	
	public void	ModifyCash(int nCashGain)
	{
		// The sum is computed as a long so a large gain cannot wrap around. With cash at
		// int.MaxValue - 10 and a gain of 100, the result is capped at int.MaxValue. Only the
		// upper end is capped.
		long lNewCash = m_GameSave.playerData.Cash + (long)nCashGain;
		
		if(lNewCash > int.MaxValue)
		{
			m_GameSave.playerData.Cash = int.MaxValue;
		}
		else
		{
			m_GameSave.playerData.Cash += nCashGain;
		}
		
		// nMaximumCash keeps the highest cash ever held. The achievement fires only on the call
		// that first raises it from below 10,000,000 to at least that amount.
		if(m_GameSave.playerData.Cash > m_GameSave.successData.nMaximumCash)
		{
			const int LOT_OF_CASH = 10000000;
			int nOldMaxCash = m_GameSave.successData.nMaximumCash;
			m_GameSave.successData.nMaximumCash = m_GameSave.playerData.Cash;
			if(nOldMaxCash < LOT_OF_CASH && m_GameSave.successData.nMaximumCash >= LOT_OF_CASH)
			{
				Debug.Log("Success ! You saved 10.000.000$ !!!");
				GameCenterSuccess(GameCenterIdx.GC_LOT_OF_CASH);
			}
		}
		WriteSaveData();
	}
	#endregion
	
	/// <summary>
	/// Cup 0 is never unlockable this way, except through the cheat. Cup n is unlockable when every
	/// race of cup n-1 has at least one star. An empty race array counts as unlockable.
	/// </summary>
	public	bool	IsCupUnlockable(int nIdx)
	{
		if(m_bUnlockCheat) return true;
		
		if(nIdx>0)
		{
			int[] starCountArr = m_GameSave.careerData.CareerStarCupCount[nIdx-1];
			
			bool isUnlockable = true;
			foreach(int val in starCountArr)
			{
				if(val<=0)
				{
					isUnlockable = false;
				}
			}
			return isUnlockable;
		}
		return false;
	}
	
	/// <summary>
	/// Returns true if the cup was already unlocked or is bought now. It returns false only when
	/// the cup is locked and cash is below its price.
	/// </summary>
	public bool UnlockCup(int nIdx)
	{
		bool isUnlocked = IsCupUnlocked(nIdx);
		int price = AssetHolder.get().GetCupConfig(nIdx).m_nPriceToUnlock;
		if(!isUnlocked && price <= m_GameSave.playerData.Cash)
		{
			m_GameSave.playerData.Cash				-= price; 
			m_GameSave.careerData.CareerCupUnlock[nIdx]	= true;
			WriteSaveData();
			
			return true;
		}
		return isUnlocked;
	}
	
	public float GetBgmVolume()
	{
		return m_GameSave.optionData.fBgmVolume;
	}
	
	public float GetSfxVolume()
	{
		return m_GameSave.optionData.fSfxVolume;
	}
	
	public int	GetPlayerCash()
	{
		return m_GameSave.playerData.Cash;
	}
	
	public float GetFreeRunBestTime(int nRaceIdx)
	{
		return m_GameSave.freeRun.FreeRunBestTime[nRaceIdx].fTime;
	}
	
	public int GetCupRaceCount(int nCupIdx)
	{
		CupConfig cupConfig = AssetHolder.get().GetCupConfig(nCupIdx);
		return cupConfig.m_Races.Length;
	}
	
	public int GetCupRaceStarCount(int nCupIndex, int nRaceIndex)
	{
		return m_GameSave.careerData.CareerStarCupCount[nCupIndex][nRaceIndex]; 
	}
	
	public void SetCupRaceStarCount(int nCupIndex, int nRaceIndex, int nStarCount)
	{
		m_GameSave.careerData.CareerStarCupCount[nCupIndex][nRaceIndex] = nStarCount;
		WriteSaveData();
	}
	
	/// <summary>
	/// Uses the cupIdx and cupRaceIdx fields, which start at -1 and must be set before this call.
	/// </summary>
	public int GetCurrentCupRaceStarCount()
	{
		return m_GameSave.careerData.CareerStarCupCount[cupIdx][cupRaceIdx]; 
	}
	
	public void SetCurrentCupRaceStarCount(int nStarCount)
	{
		m_GameSave.careerData.CareerStarCupCount[cupIdx][cupRaceIdx] = nStarCount;
		WriteSaveData();
	}
	
	#region Lang save
	public void		SetCurrentLanguage(int langId)
	{
		m_GameSave.playerData.LangId = langId;
		
		lwLangManager.GetInstance().ChangeCurrentLanguage(langId);
		WriteSaveData();
	}
	
	public int		GetCurrentLanguage()
	{
		return m_GameSave.playerData.LangId;
	}
	#endregion
	
	#region Upgrade
	public int UpgradeEquiped(int nCar, int nUpgrade)
	{
		return m_GameSave.carsData[nCar].UpgradeEquiped[nUpgrade];
	}
	
	public void EquipUpgrade(int nCar, int nUpgrade, int nLevel)
	{
		EquipUpgrade(nCar, nUpgrade, nLevel, false);
	}
	
	/// <summary>
	/// With bTest, equips the level without the unlock check and without saving. Otherwise the
	/// level is equipped only when IsUpgradeUnlocked returns exactly 1.
	/// </summary>
	public void EquipUpgrade(int nCar, int nUpgrade, int nLevel, bool bTest)
	{
		if(bTest || IsUpgradeUnlocked(nCar, nUpgrade, nLevel)==1)
		{
			m_GameSave.carsData[nCar].UpgradeEquiped[nUpgrade] = nLevel;
			if(!bTest)
			{
				WriteSaveData();			
			}
		}
	}
	
	public int[] GetCurrentCarUpdateEquipment()
	{
		return m_GameSave.carsData[selectedCar].UpgradeEquiped;
	}
	
	/// <summary>
	/// The unlock flags form a flat array with UPGRADE_COUNT entries per upgrade. For example,
	/// upgrade 2 at level 1 reads index 2 * 4 + 1 = 9.
	/// </summary>
	public	int IsUpgradeUnlocked(int nCar, int nUpgrade, int nLevel)
	{
		return m_GameSave.carsData[nCar].UpgradeUnlocked[nUpgrade*UPGRADE_COUNT+nLevel];
	}
	
	public	bool IsUpgradeUnlockable(int nCar, int nUpgrade, int nLevel)
	{
		if(m_bUnlockCheat) return true;
		return GetStarCountForUpgradeUnlockable(nCar, nUpgrade, nLevel)<=GetPlayerStarCount();
	}
	
	/// <summary>
	/// The upgrade index picks the config list in the order bull bars, rims, spoiler, turbo. The
	/// level picks the entry, and the car picks its star requirement.
	/// </summary>
	public	int GetStarCountForUpgradeUnlockable(int nCar, int nUpgrade, int nLevel)
	{
		if( m_AllUpgradeCfg == null )
		{
			GameConfig	gameConfig = GameSingleton.Instance.config;
			
			UpgradeConfig[][] tAllUpgradeCfg = 
			{ 
				gameConfig.Upgrade_0_BullBarUpgrades, 
				gameConfig.Upgrade_1_RimsUpgrades, 
				gameConfig.Upgrade_2_SpoilerUpgrades, 
				gameConfig.Upgrade_3_TurboUpgrades
			};
			
			m_AllUpgradeCfg = tAllUpgradeCfg;
		}
		return m_AllUpgradeCfg[nUpgrade][nLevel].StarToUnlockPerCar[nCar];
	}
	
	/// <summary>
	/// Price lists start at level 1: level 1 reads price index 0, so level 0 has no price and would
	/// index -1. A purchase subtracts the cash, sets the unlock flag and counts the purchase.
	/// </summary>
	public void UnlockUpgrade(int nCar, int nUpgrade, int nLevel)
	{
		bool isUnlocked = (IsUpgradeUnlocked(nCar, nUpgrade, nLevel)!=0) ? true : false;
		int price = AssetHolder.get().Car_Custom.carPrices[nCar].UpgradePrices[nUpgrade][nLevel-1];
		if(!isUnlocked && price <= m_GameSave.playerData.Cash)
		{
			m_GameSave.playerData.Cash -= price;
			m_GameSave.carsData[nCar].UpgradeUnlocked[nUpgrade*UPGRADE_COUNT+nLevel] = 1;
			
			// Success count
			m_GameSave.successData.nBoughtUpgradeCount++;
			// The achievement target is cars times UPGRADE_COUNT times LEVEL_COUNT; 5 car entries
			// give 5 * 4 * 4 = 80 purchases. It fires only when the count equals the target.
			int nAllUpgradeCount = m_GameSave.carsData.Length * 
									UPGRADE_COUNT * LEVEL_COUNT;
			if(m_GameSave.successData.nBoughtUpgradeCount == nAllUpgradeCount)
			{
				Debug.Log("Success ! You bought all Upgrades !!!");
				GameCenterSuccess(GameCenterIdx.GC_ALL_UPGRADES);
			}
			
			WriteSaveData();
		}
	}
	#endregion
	
	#region Custom
	#region Sticker
	/// <summary>
	/// Follows the same buying pattern as UnlockUpgrade: nothing happens when the sticker is
	/// already owned or cash is too low.
	/// </summary>
	public void		UnlockSticker(int nCar, int nSticker)
	{
		bool isUnlocked = IsStickerUnlocked(nCar, nSticker);
		int price = AssetHolder.get().Car_Custom.carPrices[nCar].StickerPrices[nSticker];
		if(!isUnlocked && price <= m_GameSave.playerData.Cash)
		{
			m_GameSave.playerData.Cash 				-= price; 
			m_GameSave.carsData[nCar].StickerUnlocked[nSticker]	= true;
			
			// Success count
			m_GameSave.successData.nBoughtTuningCount++;
			// The target is the car count times this car's sticker count; 5 cars with 5 stickers
			// each give 25.
			int nTuningCount = m_GameSave.carsData.Length * 
				m_GameSave.carsData[nCar].StickerUnlocked.Length;
			if(m_GameSave.successData.nBoughtTuningCount == nTuningCount)
			{
				Debug.Log("Success ! You bought all Stickers !!!");
				GameCenterSuccess(GameCenterIdx.GC_ALL_PAINTINGS);
			}
			
			WriteSaveData();
		}
	}
	
	public	bool	IsStickerUnlocked(int nCar, int nSticker)
	{
		return m_GameSave.carsData[nCar].StickerUnlocked[nSticker];
	}
	
	public int		GetEquipedSticker(int nCar)
	{
		return m_GameSave.carsData[nCar].stickerId;
	}
	
	public void ToggleEquipSticker(int nCar, int nSticker)
	{
		ToggleEquipSticker( nCar, nSticker, false);
	}
	
	/// <summary>
	/// Picking the sticker that is already equipped unequips it by storing -1. With bTest, the
	/// unlock check and the save are both skipped.
	/// </summary>
	public	void	ToggleEquipSticker(int nCar, int nSticker, bool bTest)
	{
		if(bTest || IsStickerUnlocked(nCar, nSticker))
		{
			if(m_GameSave.carsData[nCar].stickerId == nSticker)
			{
				m_GameSave.carsData[nCar].stickerId = -1;
			}
			else
			{
				m_GameSave.carsData[nCar].stickerId = nSticker;
			}
			
			if(!bTest)
			{
				WriteSaveData();
			}
		}
	}
	#endregion
	
	#region Color
	public void		SetCarColorId(int nCar, int nColor)
	{
		m_GameSave.carsData[nCar].colorId = nColor;
		
		WriteSaveData();
	}
	
	public	int		GetCarColorId(int nCar)
	{
		return m_GameSave.carsData[nCar].colorId;
	}
		
	public	int		GetDefaultCarColorId(int nCar)
	{
		return AssetHolder.get().Car_Custom.carColors[nCar].nDefaultColorIndex;
	}
	#endregion
	
	#region Sticker
	public int GetCurrentCarColorId()
	{
		return m_GameSave.carsData[selectedCar].colorId;
	}
	
	public int GetCurrentDefaultCarColorId()
	{
		return GetDefaultCarColorId(selectedCar);
	}
	
	/// <summary>
	/// Indexes the car's color table by its saved color id.
	/// </summary>
	public Color GetCurrentCarColor()
	{
		return AssetHolder.get().Car_Custom.carColors[selectedCar].ColorArray[m_GameSave.carsData[selectedCar].colorId];
	}
	
	public	int GetCurrentCarStickerId()
	{
		return m_GameSave.carsData[selectedCar].stickerId;
	}
	
	public	StickerSet GetCurrentCarSticker()
	{
		return AssetHolder.get().GetStickerSet(selectedCar, m_GameSave.carsData[selectedCar].stickerId);
	}		
	#endregion
	#endregion
	
	#region Car buy
	public bool IsCarUnlocked(int nCar)
	{
		return m_GameSave.carsData[nCar].isCarUnlocked;
	}
	
	/// <summary>
	/// Reuses the cup rule with the car index, so car n follows cup n's unlock condition.
	/// </summary>
	public bool IsCarUnlockable(int nCar)
	{
		return IsCupUnlockable(nCar);
	}
	
	public bool IsCarLockedInFreemium( int nCar )
	{
        // In the freemium build, only cars 0 and 1 stay available.
        return ( FREEMIUM_VERSION && (nCar >= 2) );
	}	
	
	/// <summary>
	/// Nothing changes for an owned car or when cash is too low. SetCarColorId queues its own save
	/// before the cash is taken, and both changes end up in the same delayed write.
	/// </summary>
	public void UnlockCar(int nCar)
	{
		bool isUnlocked = IsCarUnlocked(nCar);
		int price = AssetHolder.get().Car_Custom.carPrices[nCar].CarPrice;
		if(!isUnlocked && price <= m_GameSave.playerData.Cash)
		{
			SetCarColorId(nCar, GetCurrentDefaultCarColorId());
			m_GameSave.playerData.Cash -= price;
			m_GameSave.carsData[nCar].isCarUnlocked	= true;
			
			// Success count
			m_GameSave.successData.nBoughtCarCount++;
			// The achievement fires when the bought-car count reaches exactly 4.
			int nAllCarCount = 4;
			if(m_GameSave.successData.nBoughtCarCount == nAllCarCount)
			{
				Debug.Log("Success ! You have unlocked all cars !!!");
				GameCenterSuccess(GameCenterIdx.GC_ALL_CARS);
			}
			
			WriteSaveData();
		}
	}
	#endregion
	
	public SaveData GetSaveGame()
	{
		return m_GameSave;
	}
	
	/// <summary>
	/// Maximum possible stars: 3 per race, over the cups counted by CareerCupUnlock.Length.
	/// </summary>
	public int	GetTotalStarCount()
	{
		int nTotalStarCount = 0;
		for(int nCup = 0; nCup < m_GameSave.careerData.CareerCupUnlock.Length; ++nCup)
		{
			for(int nRace = 0; nRace < m_GameSave.careerData.CareerStarCupCount[nCup].Length; ++nRace)
			{
				nTotalStarCount += 3;
			}
		}
	
		return nTotalStarCount;
	}
		
	/// <summary>
	/// Sums the saved stars over the same cups and races that GetTotalStarCount counts.
	/// </summary>
	public int GetPlayerStarCount()
	{
		int nStarCount = 0;
		for(int nCup = 0; nCup < m_GameSave.careerData.CareerCupUnlock.Length; ++nCup)
		{
			for(int nRace = 0; nRace < m_GameSave.careerData.CareerStarCupCount[nCup].Length; ++nRace)
			{
				nStarCount += m_GameSave.careerData.CareerStarCupCount[nCup][nRace];
			}
		}
		
		return nStarCount;
	}
	
	/// <summary>
	/// Hands out stars in three passes of one star each, so every race gets a star before any gets
	/// a second. With four races and 6 stars, pass one sets all four to 1, pass two sets the first
	/// two to 2, and the rest stay at 1. Races the first pass cannot reach are set to 0. Each set
	/// queues a save, and a negative count changes nothing.
	/// </summary>
	public void	SetPlayerStarCount(int nStarCount)
	{
		if(nStarCount >= 0)
		{
			int nCupCount = m_GameSave.careerData.CareerCupUnlock.Length;
			for(int nNewStarCount = 1; nNewStarCount <= 3; ++nNewStarCount)
			{
				for(int nCup = 0; nCup < nCupCount; ++nCup)
				{
					int nRaceCount = m_GameSave.careerData.CareerStarCupCount[nCup].Length;
					for(int nRace = 0; nRace < nRaceCount; ++nRace)
					{
						if(nStarCount > 0)
						{
							SetCupRaceStarCount(nCup, nRace, nNewStarCount);
							--nStarCount;
						}
						else if(nNewStarCount == 1)
						{
							SetCupRaceStarCount(nCup, nRace, 0);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns 0 as soon as any race has no stars; otherwise returns the lowest count, starting
	/// from 3. With no races it returns 3.
	/// </summary>
	public int GetMinimumStarCountByRace()
	{
		int nMinStarCount = 3;
		int nCupCount = m_GameSave.careerData.CareerCupUnlock.Length;
		
		for(int nCup = 0; nCup < nCupCount; ++nCup)
		{
			int nRaceCount = m_GameSave.careerData.CareerStarCupCount[nCup].Length;
		
			for(int nRace = 0; nRace < nRaceCount; ++nRace)
			{
				int nCupRaceStarCount = GetCupRaceStarCount(nCup, nRace);
				if(nCupRaceStarCount == 0)
				{
					return 0;
				}
				
				if(nCupRaceStarCount < nMinStarCount)
				{
					nMinStarCount = nCupRaceStarCount;
				}
			}
		}
		
		return nMinStarCount;
	}

	/// <summary>
	/// The race count comes from the cup config, while the star counts come from the save.
	/// </summary>
	public	int	GetStarCountCup(int nCupIdx)
	{
		int nStarCount = 0;
		
		for(int i=0; i<GetCupRaceCount(nCupIdx); ++i)
			nStarCount += GetCupRaceStarCount(nCupIdx, i);
		
			return nStarCount;
	}
	public	int	GetTotalStarCountCup(int nCupIdx)
	{
		int nStarCount = 0;
		
		for(int i=0; i<GetCupRaceCount(nCupIdx); ++i)
			nStarCount += 3;
		
			return nStarCount;
	}
	
	/// <summary>
	/// Records the free-run bests for selectedRace and updates the rank achievements. It saves only
	/// when something changed.
	/// </summary>
	public void RecordRaceRankTime(int nRank, int nCarCount, float time, float fSecondTime)
	{
		float   fBestTime 	   = m_GameSave.freeRun.FreeRunBestTime[selectedRace].fTime;
		int     nBestRank 	   = m_GameSave.freeRun.FreeRunBestRank[selectedRace].nRank;
		bool	bSaveData      = false;
		
		// A stored time of 0 or less means no time has been set yet, so any time replaces it.
		if(fBestTime <= 0.0f || fBestTime > time)
		{
			m_GameSave.freeRun.FreeRunBestTime[selectedRace].fTime = time;
			bSaveData = true;
		}
		
		// The same rule applies to rank. Once a race's best rank is 1 it cannot improve, so the
		// free-run win counter grows once per race. Reaching the number of free-run races fires
		// the achievement.
		if(nBestRank <= 0 || nBestRank > nRank)
		{
			m_GameSave.freeRun.FreeRunBestRank[selectedRace].nRank = nRank;
			bSaveData = true;
			
			if(nRank==1)
			{
				m_GameSave.successData.nFreeRunWonRaceCount++;
				int nFreeRunWinRaceCount = m_GameSave.freeRun.FreeRunBestRank.Length;
				if(m_GameSave.successData.nFreeRunWonRaceCount == nFreeRunWinRaceCount)
				{
					Debug.Log("Success ! You finished first in all FreeRun Races !!!");
					GameCenterSuccess(GameCenterIdx.GC_ALL_FREERUN_WINNED);
				}
			}
		}
		
		// Check Rank
		if(nRank == 1)
		{
			m_GameSave.successData.nArrivedFirstOneCount++;
			
			// First-place counts of exactly 3 and 25 fire achievements; the array index is added
			// to GC_FIRST_ONE_3.
			int[] nArrivedFirstOneCountArr = { 3, 25 };
			for(int i=0; i<nArrivedFirstOneCountArr.Length; ++i)
			{
				if(m_GameSave.successData.nArrivedFirstOneCount == nArrivedFirstOneCountArr[i])
				{
					Debug.Log("Success ! You finished first one " + nArrivedFirstOneCountArr[i] + " times !!!");
					GameCenterSuccess(GameCenterIdx.GC_FIRST_ONE_3 + i);
				}
			}
			
			// Check Early Time
			float	fFirstTimeMinusEarlyTime = fSecondTime - time;
			
			// Min early time
			float	fMinEarlyTime = m_GameSave.successData.fMinEarlyTime;
			// The margin is second place's time minus ours. On a new smallest margin, a threshold
			// fires when the old minimum was at or above it and the new one is below it. For
			// example, old 1.5 and new 0.05 fire both the 1.0 and the 0.1 entries.
			if(fMinEarlyTime > fFirstTimeMinusEarlyTime)
			{
				m_GameSave.successData.fMinEarlyTime = fFirstTimeMinusEarlyTime;
				
				float[] arrMinEarlyTime = { 1.0f, 0.1f };
				for(int i=0; i<arrMinEarlyTime.Length; ++i)
				{
					if(fMinEarlyTime >= arrMinEarlyTime[i] && fFirstTimeMinusEarlyTime < arrMinEarlyTime[i])
					{
						Debug.Log("Success ! You finished first with minus of " + arrMinEarlyTime[i] + "s early !!!");
						GameCenterSuccess(GameCenterIdx.GC_MINUS_EARLY_1 + i);
					}
				}
			}
			
			// Max early time
			float	fMaxEarlyTime = m_GameSave.successData.fMaxEarlyTime;
			// The largest margin uses the reverse test. For example, old 8 and new 12 fire only
			// the 10 s entry.
			if(fMaxEarlyTime < fFirstTimeMinusEarlyTime)
			{
				m_GameSave.successData.fMaxEarlyTime = fFirstTimeMinusEarlyTime;
				
				float[] arrMaxEarlyTime = { 10.0f, 30.0f };
				for(int i=0; i<arrMaxEarlyTime.Length; ++i)
				{
					if(fMaxEarlyTime <= arrMaxEarlyTime[i] && fFirstTimeMinusEarlyTime > arrMaxEarlyTime[i])
					{
						Debug.Log("Success ! You finished first with plus of " + arrMaxEarlyTime[i] + "s early !!!");
						GameCenterSuccess(GameCenterIdx.GC_PLUS_EARLY_10 + i);
					}
				}
			}
			
			bSaveData = true;
		}
		
		// Finishing last (rank equal to the car count) is counted separately. With one car, rank 1
		// counts as both first and last.
		if(nRank == nCarCount)
		{
			m_GameSave.successData.nArrivedLastOneCount++;
			
			int[] arrNbrMax = { 3 };
			for(int i=0; i<arrNbrMax.Length; ++i)
			{
				if(m_GameSave.successData.nArrivedLastOneCount == arrNbrMax[i])
				{
					Debug.Log("Success ! You finished last one " + arrNbrMax[i] + " times !!!");
					GameCenterSuccess(GameCenterIdx.GC_LOOSER);
				}
			}
			
			bSaveData = true;
		}
		
		if(bSaveData)
		{
			WriteSaveData();
		}
	}
	
	/// <summary>
	/// Saves and fires the career achievement whenever the minimum stars per race differs from the
	/// stored value, whether it went up or down.
	/// </summary>
	public void UpdateFinishedCareerStarCount()
	{
		// Success count
		int nFinishedCareerStarCount = GetMinimumStarCountByRace();
		if(nFinishedCareerStarCount != m_GameSave.successData.nFinishedCareerStarCount)
		{
			m_GameSave.successData.nFinishedCareerStarCount = nFinishedCareerStarCount;
			
			WriteSaveData();
			
			Debug.Log("Success ! You have finished career with " + nFinishedCareerStarCount + " stars in each race !!!");
			GameCenterSuccess(GameCenterIdx.GC_ALL_STARS_IN_CAREER);
		}
	}
	
	/// <summary>
	/// Distances are in metres, and the thresholds are km times 1000. A threshold fires when one
	/// call crosses it; for example, 19,990 m plus 20 m crosses 20,000. No save is queued here, so
	/// the total is written with the next save queued elsewhere.
	/// </summary>
	public void UpdateTotalDistance(float fFrameDistance)
	{
		float fTotalDistance = m_GameSave.successData.fTotalDistance;
		m_GameSave.successData.fTotalDistance += fFrameDistance;
		
		const float KM_IN_METER = 1000; // It's KM
		float[] arrTotalDistance = { 20.0f, 500.0f, 40000.0f };
		for(int i=0; i<arrTotalDistance.Length; ++i)
		{
			float fTotalDistanceInMeter = arrTotalDistance[i] * KM_IN_METER;
			if(fTotalDistance < fTotalDistanceInMeter
				&& m_GameSave.successData.fTotalDistance >= fTotalDistanceInMeter)
			{
				Debug.Log("Success ! You have a total distance of " + arrTotalDistance[i] + "km !!!");
				GameCenterSuccess(GameCenterIdx.GC_DIRT_KM_20 + i);
			}
		}
	}
	
	/// <summary>
	/// The single-run record is compared against 500 m. The total drift thresholds of 20, 100 and
	/// 666 km use the same crossing test. A save is queued on every call.
	/// </summary>
	public void UpdateDriftDistance(float fDriftDistance)
	{
		float fMaxDriftDistance = m_GameSave.successData.fMaxDriftDistance;
		const float KM_IN_DRIFT = 1000;
		if(fMaxDriftDistance < fDriftDistance)
		{
			m_GameSave.successData.fMaxDriftDistance = fDriftDistance;
			
			float fMaxDriftDistanceByRace = 0.5f;
			float fMaxDriftDistanceInMeter = fMaxDriftDistanceByRace * KM_IN_DRIFT;
			if(fMaxDriftDistance < fMaxDriftDistanceInMeter
				&& fDriftDistance >= fMaxDriftDistanceInMeter)
			{
				Debug.Log("Success ! You made drift distance of " + fMaxDriftDistanceInMeter + "m !!!");
				GameCenterSuccess(GameCenterIdx.GC_BIG_DRIFT);
			}
		}
		
		float fTotalDriftDistance = m_GameSave.successData.fDriftDistance;
		m_GameSave.successData.fDriftDistance += fDriftDistance;
		
		float[] arrTotalDriftDistance = { 20.0f, 100.0f, 666.0f };
		for(int i=0; i<arrTotalDriftDistance.Length; ++i)
		{
			float fTotalDriftDistanceInMeter = arrTotalDriftDistance[i] * KM_IN_DRIFT;
			if(fTotalDriftDistance < fTotalDriftDistanceInMeter
				&& m_GameSave.successData.fDriftDistance >= fTotalDriftDistanceInMeter)
			{
				Debug.Log("Success ! You made a total drift distance of " + arrTotalDriftDistance[i] + "km !!!");
				GameCenterSuccess(GameCenterIdx.GC_DRIFT_KM_20 + i);
			}
		}
		
		WriteSaveData();
	}
	
	/// <summary>
	/// Follows the same pattern as UpdateDriftDistance, with a 1 km single-jump record and totals
	/// of 10, 25 and 50 km.
	/// </summary>
	public void UpdateAirDistance(float fAirDistance)
	{
		float fMaxAirDistance = m_GameSave.successData.fMaxAirDistance;
		const float KM_IN_METER = 1000; // It's KM
		if(fMaxAirDistance < fAirDistance)
		{
			m_GameSave.successData.fMaxAirDistance = fAirDistance;
			
			float fMaxAirDistanceByRace = 1.0f;
			float fMaxAirDistanceInMeter = fMaxAirDistanceByRace * KM_IN_METER;
			if(fMaxAirDistance < fMaxAirDistanceInMeter
				&& fAirDistance >= fMaxAirDistanceInMeter)
			{
				Debug.Log("Success ! You made jump distance of " + fMaxAirDistanceByRace + "km !!!");
				GameCenterSuccess(GameCenterIdx.GC_BIG_JUMP);
			}
		}
		
		float fTotalAirDistance = m_GameSave.successData.fAirDistance;
		m_GameSave.successData.fAirDistance += fAirDistance;
		
		float[] arrTotalAirDistance = { 10.0f, 25.0f, 50.0f };
		for(int i=0; i<arrTotalAirDistance.Length; ++i)
		{
			float fTotalAirDistanceInMeter = arrTotalAirDistance[i] * KM_IN_METER;
			if(fTotalAirDistance < fTotalAirDistanceInMeter
				&& m_GameSave.successData.fAirDistance >= fTotalAirDistanceInMeter)
			{
				Debug.Log("Success ! You made a total jump distance of " + arrTotalAirDistance[i] + "km !!!");
				GameCenterSuccess(GameCenterIdx.GC_JUMP_KM_10 + i);
			}
		}
		
		WriteSaveData();
	}
	
	/// <summary>
	/// A new record fires the achievement when it crosses 15. A save is queued on every call;
	/// UpdateHighSpeedDuration works the same way.
	/// </summary>
	public void UpdateBackTrackDuration(float fBackTrackDuration)
	{
		float fMaxBackTrackDuration = m_GameSave.successData.fMaxBackTrackDuration;
		if(fBackTrackDuration > fMaxBackTrackDuration)
		{
			m_GameSave.successData.fMaxBackTrackDuration = fBackTrackDuration;
			
			float fMaxBackTrackDurationByRace = 15;
			if(fMaxBackTrackDuration < fMaxBackTrackDurationByRace
				&& fBackTrackDuration >= fMaxBackTrackDurationByRace)
			{
				Debug.Log("Success ! You have a back track duration of " + fMaxBackTrackDurationByRace + "s !!!");
				GameCenterSuccess(GameCenterIdx.GC_BACK_TRACK);
			}
		}
		
		WriteSaveData();
	}
	
	public void UpdateHighSpeedDuration(float fHighSpeedDuration)
	{
		float fMaxHighSpeedTime = m_GameSave.successData.fMaxHighSpeedTime;
		if(fHighSpeedDuration > fMaxHighSpeedTime)
		{
			m_GameSave.successData.fMaxHighSpeedTime = fHighSpeedDuration;
			
			float fMaxHighSpeedTimeByRace = 15;
			if(fMaxHighSpeedTime < fMaxHighSpeedTimeByRace
				&& fHighSpeedDuration >= fMaxHighSpeedTimeByRace)
			{
				Debug.Log("Success ! You have a high speed duration of " + fMaxHighSpeedTimeByRace + "s !!!");
				GameCenterSuccess(GameCenterIdx.GC_HIGH_SPEED);
			}
		}
		
		WriteSaveData();
	}
	
	/// <summary>
	/// The achievement fires only on the exact call that reaches 250; later increments do not fire
	/// it again. The other counters below follow the same rule.
	/// </summary>
	public void UpdateIncDodgeCount()
	{
		m_GameSave.successData.nDodgedCarCount++;
		
		int nDodgedCarCount = 250;
		if(m_GameSave.successData.nDodgedCarCount == nDodgedCarCount)
		{
			Debug.Log("Success ! You dodged a total of " + nDodgedCarCount + " cars !!!");
			GameCenterSuccess(GameCenterIdx.GC_LOT_OF_DODGES);
		}
		
		WriteSaveData();
	}
	
	public void UpdateIncSmokeCount()
	{
		m_GameSave.successData.nSmokedCarCount++;
		
		int nSmokedCarCount = 25;
		if(m_GameSave.successData.nSmokedCarCount == nSmokedCarCount)
		{
			Debug.Log("Success ! You smoked car a total of " + nSmokedCarCount + " times !!!");
			GameCenterSuccess(GameCenterIdx.GC_LOT_OF_SMOKES);
		}
		
		WriteSaveData();
	}
	
	public void UpdateIncCrashCount()
	{
		m_GameSave.successData.nCrashCount++;
		
		int nCrashCountMax = 25;
		if(m_GameSave.successData.nCrashCount == nCrashCountMax)
		{
			Debug.Log("Success ! You crash your car a total of " + nCrashCountMax + " times !!!");
			GameCenterSuccess(GameCenterIdx.GC_LOT_OF_CRASH);
		}
		
		WriteSaveData();
	}
	
	public void UpdateIncTruckBonusCount()
	{
		m_GameSave.successData.nTruckBonusCount++;
		
		int nTruckBonusMax = 30;
		if(m_GameSave.successData.nTruckBonusCount == nTruckBonusMax)
		{
			Debug.Log("Success ! You made bonus truck a total of " + nTruckBonusMax + " times !!!");
			GameCenterSuccess(GameCenterIdx.GC_BONUS_TRUCK);
		}
		
		WriteSaveData();
	}
	
	/// <summary>
	/// Saves only when the whole-number part of the total grows or an achievement fires. For
	/// example, 4.7 to 5.1 saves, but 4.2 to 4.7 does not. The total threshold of 100 is compared
	/// with the truncated previous total.
	/// </summary>
	public void UpdateUsedBoost(float fUsedBoost, float fUsedBoostDuringRace)
	{
		bool bSave = false;
		
		int nPreviousTotalUsedBoost = (int)m_GameSave.successData.fTotalUsedBoost;
		m_GameSave.successData.fTotalUsedBoost += fUsedBoost;
		int nCurrentTotalUsedBoost = (int)m_GameSave.successData.fTotalUsedBoost;
		if(nCurrentTotalUsedBoost > nPreviousTotalUsedBoost)
		{
			bSave = true;
		}
		
		float[] arrTotalBoostUsed = { 100.0f };
		for(int i=0; i<arrTotalBoostUsed.Length; ++i)
		{
			if(nPreviousTotalUsedBoost < arrTotalBoostUsed[i]
				&& m_GameSave.successData.fTotalUsedBoost >= arrTotalBoostUsed[i])
			{
				Debug.Log("Success ! You used a total of " + (int)arrTotalBoostUsed[i] + " boost kit !!!");
				GameCenterSuccess(GameCenterIdx.GC_BOOST_KIT_TOTAL);
				bSave = true;
			}
		}
		
		float fPreviousMaxUsedBoost = m_GameSave.successData.fMaxUsedBoost;
		if(fPreviousMaxUsedBoost < fUsedBoostDuringRace)
		{
			m_GameSave.successData.fMaxUsedBoost = fUsedBoostDuringRace;
			
			float[] arrBoostByRace = { 15.0f };
			for(int i=0; i<arrBoostByRace.Length; ++i)
			{
				if(fPreviousMaxUsedBoost < arrBoostByRace[i]
					&& fUsedBoostDuringRace >= arrBoostByRace[i])
				{
					Debug.Log("Success ! You used " + (int)arrBoostByRace[i] + " boost kit during this race !!!");
					GameCenterSuccess(GameCenterIdx.GC_BOOST_KIT_BY_RUN);
					bSave = true;
				}
			}
		}
		
		if(bSave)
		{
			WriteSaveData();
		}
	}
	
	public void UpdateIncAvoidedPoliceCount()
	{
		m_GameSave.successData.nPoliceWithoutAccidentCount++;
		
		int nAvoidedPoliceWithoutAccidentCountMax = 25;
		if(m_GameSave.successData.nPoliceWithoutAccidentCount == nAvoidedPoliceWithoutAccidentCountMax)
		{
			Debug.Log("Success ! You avoid police cars " + nAvoidedPoliceWithoutAccidentCountMax + " times !!!");
			GameCenterSuccess(GameCenterIdx.GC_POLICE_WITHOUT_CRASH);
		}
		
		WriteSaveData();
	}
	
	public void GameCenterSuccess(GameCenterIdx gameCenterIdx)
	{
	}

	#region Freemium check
	/// <summary>
	/// Always turns the flag off, writing 0 to PlayerPrefs and to the static field.
	/// </summary>
	public	static void	CheckFreemiumVersion()
	{
		SetFreemiumVersion(false);
	}
	
	/// <summary>
	/// CheckFreemiumVersion runs first and stores 0, so the value read back is 0 and this returns
	/// false.
	/// </summary>
	public	static bool	IsFreemiumVersion()
	{
		CheckFreemiumVersion();
		return PlayerPrefs.GetInt("FreemiumVersion") == 1;
	}
	
	public static void	SetFreemiumVersion(bool bFreemium) 
	{
		PlayerPrefs.SetInt("FreemiumVersion", bFreemium ? 1 : 0);
		FREEMIUM_VERSION	= bFreemium;
	}
	#endregion
}
