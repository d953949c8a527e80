/*
 * Reveals the race ranking as a coroutine, one line every half second. Awake caches the sibling
 * EndBoxPanel and its Texts/Total and Texts/Total_sum transforms. ShowRanking plays a won or lost
 * sound and hides every rank text. It then fills each line with a localized rank label and the
 * finishing time, enlarging and tinting the player's line. Outside career mode it shifts the
 * totals, and only then does it activate the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EndBoxRankText : MonoBehaviour
{
	public Color m_PlayerRankColor;
	public SpriteText[] m_RankArray;
	
	private GameObject m_endingPanel;
	private Transform m_totalTrans;
	private Transform m_totalSumTrans;

	private float m_fTextDuration = 0.5f; 

	void Awake()
	{
		// Needs a sibling named EndBoxPanel with a Texts child holding Total and Total_sum; the
		// chained lookups need every level to exist.
		m_endingPanel = transform.parent.FindChild("EndBoxPanel").gameObject;
		m_totalTrans = transform.parent.FindChild("EndBoxPanel").FindChild("Texts").FindChild("Total");
		m_totalSumTrans = transform.parent.FindChild("EndBoxPanel").FindChild("Texts").FindChild("Total_sum");
	}
	
	public IEnumerator ShowRanking(lwCar_Stats stats, bool isCareer, int nStarAlreadyWon, int nStarCount, int extraStarGain,
		                         IList<String> changePlayerList, float[] fTimingArray, int nPlayerRank)
	{
		GameContext gc = GameSingleton.Instance.context;
		lwLangManager langMgr = lwLangManager.GetInstance();

		Color invisible = new Color(1f, 1f, 1f, 0f);
			
		gc.PlayOneShotSFX(nPlayerRank == 1 ? SFX.RaceWon : SFX.RaceLost);
		
		foreach (SpriteText text in m_RankArray)
		{
			text.SetColor(invisible);
		}
		
		if (m_RankArray.Length != 4)
		{
			Debug.LogError("wrong rank array size !");
		}

		string idPrefix = "str_end_rank";
			
		// Lines are indexed by the same i as fTimingArray, so m_RankArray needs at least as many
		// entries; in multiplayer only the first nRankCount-2 lines are filled and the rest stay
		// invisible.
		int nRankCount = fTimingArray.Length; // number of players
		if(GameSingleton.Instance.context.raceMode != RaceMode.Multi)
		{
			for (int i = 0; i < nRankCount; ++i)
			{
				yield return new WaitForSeconds(m_fTextDuration);

				SpriteText sptext = m_RankArray[i];

				string sText = langMgr.GetString(idPrefix + (i + 1).ToString());
				
				if (i == nPlayerRank - 1)
				{
					sptext.SetColor(m_PlayerRankColor);
					sptext.SetCharacterSize(12);
				}
				else
				{
					sptext.SetColor(Color.white);
					sptext.SetCharacterSize(10);
				}
				

				//Show end of race timing for each players
				string sTimingText;
				// A time of zero or less counts as no result and shows a dotted placeholder.
				if (i >= fTimingArray.Length || fTimingArray[i] <= 0f)
				{
					sTimingText = "   ........";
				}
				else
				{
					float fTime = fTimingArray[i];
					// For 65.5 s: floor(6550) % 100 gives 50 hundredths, and 65 s splits into 1
					// min 5 s, so the text reads "   01:05.50".
					int nhundredths = (int)Mathf.Floor(fTime * 100f);
					nhundredths %= 100;
					
					int nSecond = (int)Mathf.Floor(fTime);
					
					int nMin = nSecond / 60;
					nSecond %= 60;
					
					sTimingText = string.Format("   {0:00}:{1:00}.{2:00}", nMin, nSecond, nhundredths);
				}
				sptext.Text = sText + sTimingText;			
			}
		}
		else
		{
			for (int i = 0; i < (nRankCount-2); ++i)
			{
				yield return new WaitForSeconds(m_fTextDuration);
				SpriteText sptext = m_RankArray[i];
				string sText = langMgr.GetString(idPrefix + (i + 1).ToString());

				if (i == nPlayerRank - 1)
				{
					sptext.SetColor(m_PlayerRankColor);
					sptext.SetCharacterSize(12);
				}
				else
				{
					sptext.SetColor(Color.white);
					sptext.SetCharacterSize(10);
				}

				//Show end of race timing for each players
				string sTimingText;
				if (i >= fTimingArray.Length || fTimingArray[i] <= 0f)
				{
					sTimingText = "   ........";
				}
				else
				{
					float fTime = fTimingArray[i];
					int nhundredths = (int)Mathf.Floor(fTime * 100f);
					nhundredths %= 100;

					int nSecond = (int)Mathf.Floor(fTime);

					int nMin = nSecond / 60;
					nSecond %= 60;

					sTimingText = string.Format("   {0:00}:{1:00}.{2:00}", nMin, nSecond, nhundredths);
				}
				sptext.Text = sText + sTimingText;
			}
		}

		if (!isCareer)
		{
			// Outside career, Total moves 5 right and 35 up and Total_sum moves 35 up in world
			// space; this adds to the current position on every call.
			Vector3 v3transNotCareer = new Vector3(m_totalTrans.position.x + 5f, m_totalTrans.position.y + 35f, m_totalTrans.position.z);
			Vector3 v3transBisNotCareer = new Vector3(m_totalSumTrans.position.x, m_totalSumTrans.position.y + 35f, m_totalSumTrans.position.z);
			m_totalTrans.position = v3transNotCareer;
			m_totalSumTrans.position = v3transBisNotCareer;
		}
		
		m_endingPanel.SetActiveRecursively(true);
	}
}
