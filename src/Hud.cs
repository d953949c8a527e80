using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-race HUD (prefab "GUI_Ingame/HUDAnuman"): count-down, speed, boost, rank, progress and
/// race time, reward messages, crash/wrong-way warnings, the police light, pause, the white
/// fades of respawns, and the end-of-race box.
/// Each label is a SpriteText child found by name (CountDown, Speed, Boost, Rank, Progress, Time,
/// GFX, Gyro, Reward, RewardsText, Pause, Message) or created when the prefab has none.
/// </summary>
public class Hud : MonoBehaviour
{
	public enum GFX
	{
		CRASH,
		WRONG_WAY
	}

	/// <summary>
	/// Cash below this is not worth a reward message.
	/// </summary>
	public const int MINIMUM_CASH = 10;

	// Touch buttons of the mobile build; nothing sets them on PC.
	public bool Boosting = false;
	public bool Braking = false;
	public bool Drifting = false;

	public bool m_StopAllRewardMessages = false;

	public SpriteText m_CountDownText;
	public SpriteText m_SpeedText;
	public SpriteText m_BoostText;
	public SpriteText m_RankText;
	public SpriteText m_ProgressText;
	public SpriteText m_TimeText;
	public SpriteText m_GFXText;
	public SpriteText m_GyroText;
	public SpriteText m_RewardText;
	public SpriteText m_RewardsText;
	public SpriteText m_PauseText;
	public SpriteText m_MessageText;

	// Optional full-screen sprite coloured by the fades.
	public PackedSprite m_FadeSprite;

	// End box parts, in the prefab.
	public EndBoxRankText m_EndBoxRank;
	public EndBoxTexts m_EndBoxTexts;

	public float m_fRewardDuration = 0.5f;
	public float m_fFinalRewardDuration = 1.5f;

	private float[] m_DistanceRatios = new float[0];
	private bool m_bGFXShown = false;
	private GFX m_CurrentGFX = GFX.CRASH;
	private float m_fRewardHideTime = -1f;
	// Until then the line keeps the amounts of finished activities: running amounts don't replace them.
	private float m_fFinalRewardHoldTime = -1f;
	private float m_fRewardsTextHideTime = -1f;
	private IList<string> m_RewardList;
	private bool m_bLeaving = false;

	/// <summary>
	/// Colour of the fade overlay; alpha 0 when the screen is clear, 1 when covered.
	/// </summary>
	public Color FadeColor { get; private set; }

	private void Awake()
	{
		m_CountDownText = FindOrCreateText(m_CountDownText, "CountDown");
		m_SpeedText = FindOrCreateText(m_SpeedText, "Speed");
		m_BoostText = FindOrCreateText(m_BoostText, "Boost");
		m_RankText = FindOrCreateText(m_RankText, "Rank");
		m_ProgressText = FindOrCreateText(m_ProgressText, "Progress");
		m_TimeText = FindOrCreateText(m_TimeText, "Time");
		m_GFXText = FindOrCreateText(m_GFXText, "GFX");
		m_GyroText = FindOrCreateText(m_GyroText, "Gyro");
		m_RewardText = FindOrCreateText(m_RewardText, "Reward");
		m_RewardsText = FindOrCreateText(m_RewardsText, "RewardsText");
		m_PauseText = FindOrCreateText(m_PauseText, "Pause");
		m_MessageText = FindOrCreateText(m_MessageText, "Message");
		FadeColor = new Color(1f, 1f, 1f, 0f);
	}

	private SpriteText FindOrCreateText(SpriteText current, string sName)
	{
		if (current != null)
		{
			return current;
		}
		Transform child = transform.Find(sName);
		if (child != null)
		{
			SpriteText found = child.GetComponent<SpriteText>();
			if (found != null)
			{
				return found;
			}
		}
		GameObject go = new GameObject(sName);
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		SpriteText text = go.AddComponent<SpriteText>();
		text.Text = "";
		return text;
	}

	#region Race values

	public void InitValues()
	{
		m_StopAllRewardMessages = false;
		m_bGFXShown = false;
		m_CountDownText.Text = "";
		m_GFXText.Text = "";
		m_GyroText.Text = "";
		m_RewardText.Text = "";
		m_fFinalRewardHoldTime = -1f;
		m_RewardsText.Text = "";
		m_PauseText.Text = "";
		m_MessageText.Text = "";
		m_TimeText.Text = FormatTime(0f);
		SetHudInfo(0f, 0, 0f);
	}

	/// <summary>
	/// 3, 2, 1 are shown as numbers, 0 as the start word, -1 clears the label.
	/// </summary>
	public void SetCountDown(int nCount)
	{
		if (nCount > 0)
		{
			m_CountDownText.Text = nCount.ToString();
		}
		else if (nCount == 0)
		{
			m_CountDownText.Text = GetText("str_hud_go");
		}
		else
		{
			m_CountDownText.Text = "";
		}
	}

	/// <summary>
	/// Progress of each car along the race, 0..1, the player first; -1000 marks an unused slot.
	/// Shows the player's progress and rank.
	/// </summary>
	public void SetDistanceRatioArray(float[] distanceRatioArray)
	{
		if (distanceRatioArray == null)
		{
			return;
		}
		if (m_DistanceRatios.Length != distanceRatioArray.Length)
		{
			m_DistanceRatios = new float[distanceRatioArray.Length];
		}
		Array.Copy(distanceRatioArray, m_DistanceRatios, distanceRatioArray.Length);

		if (m_DistanceRatios.Length == 0 || m_DistanceRatios[0] <= -999f)
		{
			m_RankText.Text = "";
			m_ProgressText.Text = "";
			return;
		}

		float fPlayer = m_DistanceRatios[0];
		int nCarCount = 0;
		int nAhead = 0;
		for (int i = 0; i < m_DistanceRatios.Length; ++i)
		{
			if (m_DistanceRatios[i] <= -999f) continue;
			++nCarCount;
			if (i > 0 && m_DistanceRatios[i] > fPlayer) ++nAhead;
		}

		int nRank = nAhead + 1;
		GameState gameState = GameSingleton.Instance.gameState;
		if (gameState != null && gameState.Ranking != null && gameState.Ranking.Count == nCarCount)
		{
			nRank = gameState.Ranking[0];
		}

		m_RankText.Text = GetText("str_hud_pos") + " " + nRank + "/" + nCarCount;
		m_ProgressText.Text = Mathf.FloorToInt(Mathf.Clamp01(fPlayer) * 100f) + "%";
	}

	/// <summary>
	/// Boost reserve (0..1), extra boost kits left, and speed in m/s shown in km/h (mph when the
	/// language is English).
	/// </summary>
	public void SetHudInfo(float fBoost, int nExtraBoostCount, float fSpeed)
	{
		bool bMph = GameSingleton.Instance.context.bShowMph;
		int nSpeed = Mathf.FloorToInt(fSpeed * (bMph ? 2.23694f : 3.6f));
		m_SpeedText.Text = nSpeed + (bMph ? " mph" : " km/h");
		m_BoostText.Text = GetText("str_hud_boost") + " " + Mathf.FloorToInt(Mathf.Clamp01(fBoost) * 100f) + "% +" + nExtraBoostCount;
	}

	public void ShowGyro(bool bShow)
	{
		m_GyroText.Text = bShow ? GetText("str_hud_police") : "";
	}

	public void ShowGFX(GFX gfx)
	{
		m_bGFXShown = true;
		m_CurrentGFX = gfx;
		m_GFXText.Text = GetText((gfx == GFX.CRASH) ? "str_hud_crash" : "str_hud_wrongway");
	}

	public void HideGFX()
	{
		m_bGFXShown = false;
		m_GFXText.Text = "";
	}

	public bool IsGFXShowed(GFX gfx)
	{
		return m_bGFXShown && m_CurrentGFX == gfx;
	}

	#endregion

	#region Rewards

	/// <summary>
	/// Running amount of an activity still going on (drift, jump, slipstream).
	/// </summary>
	public void ShowRewardMessage(Stats stat, int nCash, float fSize)
	{
		if (m_StopAllRewardMessages || Time.time < m_fFinalRewardHoldTime)
		{
			return;
		}
		m_RewardText.Text = GetStatName(stat) + " $" + nCash;
		m_fRewardHideTime = Time.time + m_fRewardDuration;
	}

	/// <summary>
	/// Amount earned by a finished activity.
	/// </summary>
	public void ShowFinalRewardMessage(Stats stat, int nCash, float fSize)
	{
		if (m_StopAllRewardMessages || nCash <= 0)
		{
			return;
		}
		// Under the last one still held, so that two activities ending together both show.
		string sHeld = m_RewardText.Text;
		string sLine = GetStatName(stat) + " +$" + nCash;
		m_RewardText.Text = (Time.time < m_fFinalRewardHoldTime ? sHeld.Substring(sHeld.LastIndexOf('\n') + 1) + "\n" : "") + sLine;
		m_fRewardHideTime = m_fFinalRewardHoldTime = Time.time + m_fFinalRewardDuration;
	}

	/// <summary>
	/// Praise for a big drift or jump.
	/// </summary>
	public void ShowRewardsText(Stats stat, int nCash)
	{
		if (m_StopAllRewardMessages)
		{
			return;
		}
		m_RewardsText.Text = GetText(nCash >= MINIMUM_CASH * 10 ? "str_hud_huge" : "str_hud_nice").Replace("%STAT%", GetStatName(stat));
		m_fRewardsTextHideTime = Time.time + m_fFinalRewardDuration;
	}

	private static string GetStatName(Stats stat)
	{
		return GetText("str_hud_" + stat.ToString().ToLower());
	}

	private static string GetText(string sId)
	{
		return lwLangManager.GetInstance().GetString(sId);
	}

	#endregion

	#region Fades and pause

	/// <summary>
	/// Covers the screen with the colour over fDuration real seconds (runs while time is frozen).
	/// </summary>
	public IEnumerator FadeOut(float fDuration, Color color)
	{
		return Fade(fDuration, color, 0f, 1f);
	}

	/// <summary>
	/// Uncovers the screen from the colour over fDuration real seconds.
	/// </summary>
	public IEnumerator FadeIn(float fDuration, Color color)
	{
		return Fade(fDuration, color, 1f, 0f);
	}

	private IEnumerator Fade(float fDuration, Color color, float fFrom, float fTo)
	{
		float fStart = Time.realtimeSinceStartup;
		while (true)
		{
			float fRatio = (fDuration > 0f) ? Mathf.Clamp01((Time.realtimeSinceStartup - fStart) / fDuration) : 1f;
			SetFade(color, Mathf.Lerp(fFrom, fTo, fRatio));
			if (fRatio >= 1f)
			{
				break;
			}
			yield return null;
		}
	}

	private void SetFade(Color color, float fAlpha)
	{
		FadeColor = new Color(color.r, color.g, color.b, fAlpha);
		if (m_FadeSprite != null)
		{
			m_FadeSprite.SetColor(FadeColor);
		}
	}

	/// <summary>
	/// Pauses the race (time frozen outside multiplayer) and shows the pause label.
	/// </summary>
	public void Pause()
	{
		GameSingleton.Instance.context.TogglePause(true);
		m_PauseText.Text = GetText("str_hud_pause");
	}

	public void Resume()
	{
		GameSingleton.Instance.context.TogglePause(false);
		m_PauseText.Text = "";
	}

	#endregion

	private void Update()
	{
		GameState gameState = GameSingleton.Instance.gameState;

		if (gameState != null && gameState.timer != null &&
			(gameState.phase == GameState.Phase.Racing || gameState.phase == GameState.Phase.EndOfRace))
		{
			m_TimeText.Text = FormatTime(gameState.timer.time);
		}

		if (m_fRewardHideTime >= 0f && Time.time > m_fRewardHideTime)
		{
			m_RewardText.Text = "";
			m_fRewardHideTime = -1f;
		}
		if (m_fRewardsTextHideTime >= 0f && Time.time > m_fRewardsTextHideTime)
		{
			m_RewardsText.Text = "";
			m_fRewardsTextHideTime = -1f;
		}

		// Escape pauses and resumes the race.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (GameContext.isPaused)
			{
				Resume();
			}
			else if (gameState != null && gameState.phase == GameState.Phase.Racing)
			{
				Pause();
			}
		}
	}

	#region End of race

	/// <summary>
	/// End of the race: the end box shows the ranks and times (EndBoxRankText), then the cash
	/// lines and stars (EndBoxTexts); its buttons go back to the menu, show the rewards or
	/// restart.
	/// </summary>
	public IEnumerator ShowEndingMessage(IList<int> ranking, float[] fArrivalTimes, CZCamera camera, GameObject playerObj,
		bool isCareer, int nStarAlreadyWon, int nStarCount, int[] starBountyArray, int extraStarGain,
		IList<string> rewardList, RaceConfig race)
	{
		m_StopAllRewardMessages = true;
		HideGFX();
		ShowGyro(false);
		m_CountDownText.Text = "";
		m_RewardText.Text = "";
		m_RewardsText.Text = "";
		m_RewardList = rewardList;

		lwCar_Stats stats = playerObj.GetComponent<lwCar_Stats>();
		int nPlayerRank = ranking[0];
		int nCarCount = ranking.Count;

		// Car number of each finishing slot (1 is the player); in multi, the network id + 1, the
		// same on every player's screen.
		GameContext context = GameSingleton.Instance.context;
		int[] playerOrder = new int[nCarCount];
		for (int nId = 0; nId < nCarCount; ++nId)
		{
			int nNumber = nId;
			if (context.raceMode == RaceMode.Multi)
			{
				nNumber = (nId == 0) ? context.nNetPlayerId : context.others[nId - 1].nId;
			}
			playerOrder[ranking[nId] - 1] = nNumber + 1;
		}

		BindEndButtons();
		yield return StartCoroutine(m_EndBoxRank.ShowRanking(stats, isCareer, nStarAlreadyWon, nStarCount, extraStarGain,
			rewardList, fArrivalTimes, nPlayerRank));
		yield return StartCoroutine(m_EndBoxTexts.ShowRanking(stats, isCareer, nStarAlreadyWon, nStarCount, starBountyArray,
			extraStarGain, rewardList, fArrivalTimes, playerOrder, nPlayerRank));
	}

	private void BindEndButtons()
	{
		m_EndBoxTexts.EndMenuButton.SetValueChangedDelegate(EndMenuClicked);
		m_EndBoxTexts.RewardsButton.SetValueChangedDelegate(RewardsClicked);
		// The restart button sits in the NEXT title box (index 5).
		m_EndBoxTexts.m_titleBoxArray[5].Find("RestartButtonEndMenu").GetComponent<UIButton>().SetValueChangedDelegate(RestartClicked);
	}

	private void EndMenuClicked(IUIObject obj)
	{
		LeaveRace("menu");
	}

	private void RestartClicked(IUIObject obj)
	{
		LeaveRace("Race");
	}

	/// <summary>
	/// Shows what the race unlocked, then offers the end menu button.
	/// </summary>
	private void RewardsClicked(IUIObject obj)
	{
		m_MessageText.Text = GetText("str_hud_rewards") + GetRewardLines();
		m_EndBoxTexts.RewardsButton.gameObject.SetActiveRecursively(false);
		m_EndBoxTexts.EndMenuButton.gameObject.SetActiveRecursively(true);
	}

	private string GetRewardLines()
	{
		string sLines = "";
		if (m_RewardList != null)
		{
			foreach (string sReward in m_RewardList)
			{
				if (sReward != null)
				{
					sLines += "\n" + sReward;
				}
			}
		}
		return sLines;
	}

	private void LeaveRace(string sLevel)
	{
		if (m_bLeaving)
		{
			return;
		}
		m_bLeaving = true;

		GameContext context = GameSingleton.Instance.context;
		if (GameContext.isPaused)
		{
			context.TogglePause(false);
		}
		if (sLevel == "menu")
		{
			context.m_bGetToCorrectRaceMenu = true;
			if (context.raceMode == RaceMode.Multi)
			{
				context.DestroyConcurrentData();
				context.DestroyNetworkObject();
			}
		}
		context.Application_LoadLevel(sLevel);
	}

	#endregion

	private static string FormatTime(float fTime)
	{
		if (fTime < 0f)
		{
			fTime = 0f;
		}
		int nHundredths = (int)Mathf.Floor(fTime * 100f) % 100;
		int nSecond = (int)Mathf.Floor(fTime);
		int nMin = nSecond / 60;
		nSecond %= 60;
		return string.Format("{0:00}:{1:00}.{2:00}", nMin, nSecond, nHundredths);
	}
}
