using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class EndBoxTexts : MonoBehaviour
{
	// Texts
	public Transform[] m_titleBoxArray;
	public GameObject m_goSinglePart;
	public GameObject m_goCommonPart;
	public GameObject m_goCongratsBox;
	public GameObject m_goRankingBox;
	public GameObject m_goInfractionBox;
	public GameObject m_goTotalMoneyBox;
	public GameObject m_goEndBackgroundBox;
	public PackedSprite m_congratTitle;

	public SpriteText[] m_playerNameArray;
	public SpriteText[] m_playerTimeArray;
	public PackedSprite[] m_underlinePlayerArray;

	public UIButton EndMenuButton;
	public UIButton RewardsButton;

	public SpriteText m_InfraTitle;
	public SpriteText[] m_SumTitleArray;
	public SpriteText[] m_SumArray;
	public PackedSprite[] m_Stars;
	public SpriteText[] m_StarsObj;
	public Color m_ResultColor;
	/// <summary>
	/// Pause between reveals; a click sets it to 0 for the rest of this component's life.
	/// </summary>
	private float m_fTextDuration = 0.25f;
	/// <summary>
	/// Hold after the career TOTAL line before the coroutine ends; clicks do not shorten it.
	/// </summary>
	private float m_endTextDuration = 20.0f;
	/// <summary>
	/// Length of each money count-up; a click also zeroes it.
	/// </summary>
	private float m_fScoreDuration = 1.0f;

	/// <summary>
	/// Indexes m_titleBoxArray; Count (6) is the length ShowRanking expects before it moves the
	/// boxes.
	/// </summary>
	private enum TitleBox
	{
		CONGRAT = 0,
		RANKING,
		INFRACT,
		CUPGOALS,
		TOTAL,
		NEXT,
		Count
	}
	// Others
	private enum StateEarnMoney
	{
		/// <summary>
		/// Line order of m_SumTitleArray, m_SumArray and the income array: six stat lines, their
		/// subtotal, the star target and the total; TOTAL + 1 gives the 9 slots.
		/// </summary>
		DRIFTER = 0,
		JUMPER,
		SMOKER,
		STICKER,
		DODGER,
		TRUCKER,
		SUBTOTAL,
		TARGET,
		TOTAL
	}
	void Start()
	{
		if(GameSingleton.Instance.context.raceMode == RaceMode.Multi)
		{
			m_goSinglePart.SetActiveRecursively(false);
			m_goCongratsBox.transform.position = new Vector3(0f, 40f, 3f);
			m_goRankingBox.transform.position = new Vector3(0f, 25f, 3f);
			m_goInfractionBox.transform.position = new Vector3(0f, -1f, 3f);
			m_goTotalMoneyBox.transform.position = new Vector3(0f, -24f, 3f);

			this.GetComponent<GUI9Box>().m_fHeight = 57f;

			m_SumTitleArray[2].renderer.enabled = false;
			m_SumTitleArray[3].renderer.enabled = false;
			m_SumTitleArray[4].renderer.enabled = false;
			m_SumTitleArray[5].renderer.enabled = false;
			m_SumTitleArray[6].renderer.enabled = false;
			
			m_SumArray[2].renderer.enabled = false;
			m_SumArray[3].renderer.enabled = false;
			m_SumArray[4].renderer.enabled = false;
			m_SumArray[5].renderer.enabled = false;
			m_SumArray[6].renderer.enabled = false;

			m_titleBoxArray[(int)TitleBox.NEXT].Find("RestartButtonEndMenu").gameObject.SetActiveRecursively(false);
		}
	}

	public IEnumerator ShowRanking(lwCar_Stats stats, bool isCareer, int nStarAlreadyWon, int nStarCount, int[] starArrayValue, int extraStarGain,
		                            IList<String> changePlayerList, float[] fTimingArray, int[] nPlayerOrderIdxArray, int nPlayerRank)
	{
		
		GameContext gc = GameSingleton.Instance.context;
		Color invisible = new Color(1f, 1f, 1f, 0f);
		// In career, every sum line starts white and only the first nStarAlreadyWon stars are
		// shown; further stars appear at the TARGET line below.
		if (isCareer)
		{
			//set the stars and their colors away ( career is a compo)
			int nNbStarWonToDisplay = 0;
			foreach (SpriteText text in m_SumTitleArray)
			{
				if(text != null)
				{
					text.SetColor(Color.white);
				}
			}
			
			foreach (SpriteText text in m_SumArray)
			{
				text.SetColor(Color.white);
			}
			
			foreach (PackedSprite star in m_Stars)
			{
				if (nNbStarWonToDisplay < nStarAlreadyWon)
				{
					star.renderer.enabled = true;
				}
				else
				{
					star.renderer.enabled = false;
				}
				nNbStarWonToDisplay++;
			}
			nNbStarWonToDisplay = 0;
		}

		else
		{
			//set the stars and their colors away ( career is a compo)
			int nLineIdx = 0;
			foreach (SpriteText text in m_SumTitleArray)
			{
				if(text != null)
				{
					// The target line is hidden outside career, its title here and its sum below.
					if(nLineIdx != (int)StateEarnMoney.TARGET)
					{
						text.SetColor(Color.white);
					}
					else
					{
						text.SetColor(invisible);
					}
				}
				// The index advances even for null titles, so it stays aligned with
				// StateEarnMoney.
				nLineIdx++;
			}
			
			nLineIdx = 0;
			foreach (SpriteText text in m_SumArray)
			{
				if(nLineIdx != (int)StateEarnMoney.TARGET)
				{
					text.SetColor(Color.white);
				}
				else
				{
					text.SetColor(invisible);
				}
				nLineIdx++;
			}

			// Runs only with exactly six title boxes: the ranking and infraction boxes move down,
			// cup goals are hidden and the total moves up; the offsets add to localPosition on
			// each call.
			if(m_titleBoxArray != null && m_titleBoxArray.Length == (int)TitleBox.Count)
			{
				m_titleBoxArray[(int)TitleBox.RANKING].localPosition += Vector3.down * 5.0f;
				m_titleBoxArray[(int)TitleBox.INFRACT].localPosition += Vector3.down * 10.0f;
				m_titleBoxArray[(int)TitleBox.CUPGOALS].gameObject.SetActiveRecursively(false);
				m_titleBoxArray[(int)TitleBox.TOTAL].localPosition += Vector3.up * 10.0f;
			}
		}


		//set the number of ranking to -> 4
		if (m_SumTitleArray.Length != 9)
		{
			// These size checks only log; the code below still indexes four player slots and up to
			// nine sum lines.
			Debug.LogError("wrong sum title array size !");
		}
		if (m_SumArray.Length != 9)
		{
			Debug.LogError("wrong sum array size !");
		}
		if (m_playerNameArray.Length != 4)
		{
			Debug.LogError("wrong player name array size !");
		}
		if (m_playerTimeArray.Length != 4)
		{
			Debug.LogError("wrong player time array size !");
		}
		if (m_underlinePlayerArray.Length != 4)
		{
			Debug.LogError("wrong player underline array size !");
		}
		
		// init Player Ranks and Time
		for (int i = 0; i < 4; i++)
		{
			m_playerNameArray[i].SetColor(invisible);
			m_playerTimeArray[i].SetColor(invisible);
			// Only the underline matching the 1-based nPlayerRank is shown; a rank outside 1 to 4
			// shows none.
			m_underlinePlayerArray[i].renderer.enabled = (i + 1) == nPlayerRank;
		}
		
		
		// Each timing indexes the four-slot name and time arrays and nPlayerOrderIdxArray, so at
		// most four timings fit and the order array must be at least as long.
		int nRankCount = fTimingArray.Length; // number of players
		
		//set up the UIButton depending on the context (restart & next for FTUE)
		RewardsButton.gameObject.SetActiveRecursively(false);
		EndMenuButton.gameObject.SetActiveRecursively(true);

		// The rewards button appears only in career when changePlayerList holds a non-null entry;
		// otherwise the end-menu button appears, and the cursor is shown either way.
		if (!isCareer || IsListEmpty(changePlayerList))
		{
			RewardsButton.gameObject.SetActiveRecursively(false);
			EndMenuButton.gameObject.SetActiveRecursively(true);
			Screen.showCursor = true;
		} 
		else if (isCareer && !IsListEmpty(changePlayerList)) 
		{
			RewardsButton.gameObject.SetActiveRecursively(true);
			EndMenuButton.gameObject.SetActiveRecursively(false);
			Screen.showCursor = true;
		}
		
		
		for (int i = 0; i < nRankCount; ++i) // display ranking :: 1st/2nd/3rd/4th
		{
			yield return new WaitForSeconds(m_fTextDuration);
			
			
			//Show end of race timing for each players
			string sTimingText;
			if (i >= fTimingArray.Length || fTimingArray[i] <= 0f)
			{
				sTimingText = "........";
			}
			else
			{
				float fTime = fTimingArray[i];
				// For 130.25 s: 13025 % 100 gives 25 hundredths, and 130 s splits into 2 min 10 s,
				// shown as 02:10.25.
				int nhundredths = (int)Mathf.Floor(fTime * 100f);
				nhundredths %= 100;
				
				int nSecond = (int)Mathf.Floor(fTime);
				
				int nMin = nSecond / 60;
				nSecond %= 60;
				
				sTimingText = string.Format("{0:00}:{1:00}.{2:00}", nMin, nSecond, nhundredths);
			}
			// The name combines the localized player label with this rank's entry of
			// nPlayerOrderIdxArray.
			m_playerNameArray[i].Text = lwLangManager.GetInstance().GetString("str_end_player") + " " + nPlayerOrderIdxArray[i];
			m_playerNameArray[i].SetColor(Color.white);
			m_playerTimeArray[i].Text = sTimingText;
			m_playerTimeArray[i].SetColor(Color.white);
		}
		
		yield return new WaitForSeconds(m_fTextDuration);
		m_InfraTitle.SetColor(Color.white);
		
		yield return new WaitForSeconds(m_fTextDuration);
		
		// Nine slots in StateEarnMoney order; with drift 120.7, jump 30, other stats 0 and
		// extraStarGain 50, the lines read 120, 30, 0, 0, 0, 0, subtotal 150, target 50 and total
		// 200.
		int[] nIncomeArray = new int[(int)StateEarnMoney.TOTAL + 1];
		{
			int nLineCount = 0;
			nIncomeArray[nLineCount++] = Mathf.FloorToInt(stats.GetStats(Stats.Drift)); // drift money
			nIncomeArray[nLineCount++] = Mathf.FloorToInt(stats.GetStats(Stats.Jump)); // jump money
			nIncomeArray[nLineCount++] = Mathf.FloorToInt(stats.GetStats(Stats.Smoke)); // smoke money
			nIncomeArray[nLineCount++] = Mathf.FloorToInt(stats.GetStats(Stats.Stick)); // stick money
			nIncomeArray[nLineCount++] = Mathf.FloorToInt(stats.GetStats(Stats.Dodge)); // dodge money
			nIncomeArray[nLineCount++] = Mathf.FloorToInt(stats.GetStats(Stats.Truck)); // trucker money
			nIncomeArray[nLineCount++] = nIncomeArray[(int)StateEarnMoney.DRIFTER]
				+ nIncomeArray[(int)StateEarnMoney.JUMPER]
					+ nIncomeArray[(int)StateEarnMoney.SMOKER]
					+ nIncomeArray[(int)StateEarnMoney.STICKER]
					+ nIncomeArray[(int)StateEarnMoney.DODGER]
					+ nIncomeArray[(int)StateEarnMoney.TRUCKER];
			nIncomeArray[nLineCount++] = extraStarGain; // target
			nIncomeArray[nLineCount++] = extraStarGain + nIncomeArray[(int)StateEarnMoney.DRIFTER]
				+ nIncomeArray[(int)StateEarnMoney.JUMPER]
					+ nIncomeArray[(int)StateEarnMoney.SMOKER]
					+ nIncomeArray[(int)StateEarnMoney.STICKER]
					+ nIncomeArray[(int)StateEarnMoney.DODGER]
					+ nIncomeArray[(int)StateEarnMoney.TRUCKER]; // total

			// Outside career, each line flashes in m_ResultColor, plays a credits sound when its
			// amount is positive, counts up, then turns white.
			if(isCareer == false)
			{
				for (int i = 0; i < nLineCount; ++i)
				{
					float fTimeAccum = 0f;

					if(m_SumTitleArray[i] != null)
					{
						m_SumTitleArray[i].SetColor(m_ResultColor);
					}
					
					m_SumArray[i].SetColor(m_ResultColor);
					yield return new WaitForSeconds(m_fTextDuration);

					if(nIncomeArray[i] > 0)
					{
						gc.PlayOneShotSFX(SFX.Credits, 1.0f, 0.5f);
					}

					// A click sets both durations to 0, so this count-up stops after the current
					// frame and later pauses and count-ups take no timed delay.
					while(fTimeAccum < m_fScoreDuration)
					{
						if(Input.GetMouseButtonDown(0))
						{
							m_fScoreDuration = 0f;
							m_fTextDuration = 0f;
						}

						// Lerp clamps the ratio at 1; with 0.5 s of 1 s elapsed and 200 to reach,
						// the text reads $100.
						float ratio = fTimeAccum / m_fScoreDuration;
						float val = Mathf.Lerp(0f, nIncomeArray[i], ratio);
						m_SumArray[i].Text = "$" + Mathf.FloorToInt(val).ToString();
						fTimeAccum += Time.deltaTime;
						yield return null;
					}
					
					// The loop can end before the ratio reaches 1, so the exact amount is written
					// afterwards.
					m_SumArray[i].Text = "$" + nIncomeArray[i].ToString();
					if(m_SumTitleArray[i] != null)
					{
						m_SumTitleArray[i].SetColor(Color.white);
					}
					m_SumArray[i].SetColor(Color.white);

					// The loop's own ++ adds one after these jumps: after SUBTOTAL (6) i becomes
					// 8, so TARGET is skipped, and in multiplayer, after SMOKER (2), i also
					// becomes 8.
					if(GameSingleton.Instance.context.raceMode != RaceMode.Multi)
					{
						// skip the target line
						if (i == (int)StateEarnMoney.SUBTOTAL) i += 1;
					}
					else
					{
						// multi: jump straight to the total
						if(i == (int)StateEarnMoney.SMOKER) i += 5;
					}

				}
			}
			else
			{
				// Career shows all nine lines, including TARGET.
				for (int i = 0; i < nLineCount; ++i)
				{
					if(m_SumTitleArray[i] != null)
					{
						m_SumTitleArray[i].SetColor(m_ResultColor);
					}
					m_SumArray[i].SetColor(m_ResultColor);
					yield return new WaitForSeconds(m_fTextDuration);
					
					// Stars are enabled from index 0, so the already-won ones are lit again;
					// nStarCount must not exceed m_Stars.Length.
					if (i == (int)StateEarnMoney.TARGET)
					{
						// Stars distribution: one star every 0.25s
						for (int nStar = 0; nStar < nStarCount; nStar++)
						{
							m_Stars[nStar].renderer.enabled = true;
							yield return new WaitForSeconds(m_fTextDuration);
						}
					}

					if(nIncomeArray[i] > 0)
					{
						gc.PlayOneShotSFX(SFX.Credits, 1.0f, 0.5f);
					}

					float fTimeAccum = 0f;
					while(fTimeAccum < m_fScoreDuration)
					{
						if(Input.GetMouseButtonDown(0))
						{
							m_fScoreDuration = 0f;
							m_fTextDuration = 0f;
						}

						float ratio = fTimeAccum / m_fScoreDuration;
						float val = Mathf.Lerp(0f, nIncomeArray[i], ratio);
						m_SumArray[i].Text = "$" + Mathf.FloorToInt(val).ToString();
						fTimeAccum += Time.deltaTime;
						yield return null;
					}
					
					m_SumArray[i].Text = "$" + nIncomeArray[i].ToString();
					if(m_SumTitleArray[i] != null)
					{
						m_SumTitleArray[i].SetColor(Color.white);
					}
					m_SumArray[i].SetColor(Color.white);
					// After TOTAL, the coroutine holds for m_endTextDuration, 20 s, before
					// finishing.
					if (i == (int)StateEarnMoney.TOTAL)
					{
						yield return new WaitForSeconds(m_endTextDuration);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true for a null list, an empty one, or one whose entries are all null; the first
	/// non-null entry returns false.
	/// </summary>
	public bool IsListEmpty(IList<String> changePlayerList)
	{
		if (changePlayerList == null)
		{
			return true;
		}
		for (int i = 0; i < changePlayerList.Count; i++)
		{
			if (changePlayerList[i] != null)
			{
				return false;
			}
		}
		return true;
	}
}
