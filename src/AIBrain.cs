/*
 * An AI racer that sets its own steering speed each frame from a difficulty level and its gap to
 * the player. Init reads the config, takes the difficulty's level range and clamps the starting
 * level into it. Update measures the path-index gap to the player and passes it to UpdateLevel,
 * which moves the level up or down once the gap has stayed past a threshold long enough. It then
 * passes the gap to UpdateSpeedRatio, which slows the car while it sits in the player's drift
 * smoke, writes the result to SteeringAI.MaxSpeed and refreshes the rank label. Init must run
 * before Update, because Update reads m_currentData.
 */
using System;
using UnityEngine;
using UnitySteer.Behaviors;
using UnitySteer.Helpers;

[System.Serializable]
public class AIBrainLevelData
{
	/// <summary>
	/// Added to the configured average player speed to give this level's base speed, in the same
	/// units, before the smoke ratio and the ID penalty are applied.
	/// </summary>
	public float speedDelta;

	public float visibleCrashProbability;
	public float hiddenCrashProbabilityPlayerFirst;
	public float hiddenCrashProbabilityAIFirst;

	/// <summary>
	/// Compared with the player's lead in visual control points: a lead at or above
	/// levelUpThreshold counts toward a level up, and one at or below levelDownThreshold counts
	/// toward a level down.
	/// </summary>
	public int levelUpThreshold;
	public int levelDownThreshold;

	/// <summary>
	/// Seconds the lead must stay past the matching threshold before the level changes; these ints
	/// are compared against the float timers.
	/// </summary>
	public int levelUpDeltaTime;
	public int levelDownDeltaTime;
}

[AddComponentMenu("Crazy Cars/AI/Brain")]
[RequireComponent(typeof(SteeringAI))]
public class AIBrain : MonoBehaviour
{
	#region public members
	/// <summary>
	/// While this is negative, UpdateIndicator leaves the rank label's scale alone.
	/// </summary>
	public float m_fDistanceToPlayer = -1.0f;
	#endregion
	#region private members
	/// <summary>
	/// Smoke zone length in path-index units and half-width in lanes; Init replaces these defaults
	/// with values from the config.
	/// </summary>
	private float m_fDriftSmokeMinPathIndexDelta = 8.0f;
	private float m_fDriftSmokeLaneIndexDelta = 0.6f;

	// Current AI level of difficulty.
	private AIDifficulty m_difficulty;

	// Level specific datas
	private AIBrainLevelData m_currentData = null;

	// Level range of difficulty
	private int m_nStartLevel;
	private int m_nEndLevel;

	// Timers to evaluate level changes
	private float m_fAccTimeDown = 0;
	/// <summary>
	/// Only one timer grows at a time; the other is reset whenever the gap changes side.
	/// </summary>
	private float m_fAccTimeUp = 0;

	// The current level
	private int m_nCurrentLevel = -1;

	// Speed delta factor clamped by drift smoke
	private float m_fSpeedRatio = 1.0f;
	// Is car drift smoked?
	private bool m_bIsSmoked = false;
	// How much time id car smoked
	private Single m_fSmokedDuraton = 0.0f;
	#endregion
	#region public properties

	public SpriteText positionText;

	public AIDifficulty Difficulty
	{
		get { return m_difficulty; }
		// The difficulty enum value indexes the config's start and end arrays, so it must be a
		// valid index into both.
		private set
		{
			m_difficulty = value;
			GameConfig gameConfig = GameSingleton.Instance.config;
			this.m_nStartLevel = gameConfig.AIDifficultyStartLevel[(int)value];
			this.m_nEndLevel = gameConfig.AIDifficultyEndLevel[(int)value];
		}
	}

	public int Level
	{
		get { return m_nCurrentLevel; }
		set
		{
			// Data is reloaded when the level changes, or on first use while m_currentData is
			// null; a value outside AIBrainLevels throws.
			if (m_nCurrentLevel != value || m_currentData == null) {
				m_nCurrentLevel = value;
				GameConfig gameConfig = GameSingleton.Instance.config;
				m_currentData = gameConfig.AIBrainLevels[value];
			}
		}
	}

	public int Rank { get; private set; }

	public int ID { get; private set; }

	public SteeringAI Steering { get; private set; }

	#endregion

	#region unity methods

	void Awake()
	{
		Steering = gameObject.GetComponent<SteeringAI>();
	}

	public void Init(int nID, AIDifficulty difficulty, int nLevel, float fGlobalPathIndex, float fLaneIndex)
	{
		GameConfig gameConfig = GameSingleton.Instance.config;
		m_fDriftSmokeMinPathIndexDelta = gameConfig.driftSmokeMinDistance * GameSingleton.Instance.pathAdapter.meter2VisualPathIndex;
		m_fDriftSmokeLaneIndexDelta = gameConfig.driftSmokeRadius / GameSingleton.Instance.trafficManager.laneWidth;
		ID = nID;
		Rank = -1;
		Difficulty = difficulty;
		// Difficulty has to be set first because the clamp uses its range; with a range of 2..5, a
		// requested level of 7 becomes 5.
		Level = Mathf.Clamp(nLevel, m_nStartLevel, m_nEndLevel);

		Steering.InitInstance(fGlobalPathIndex, fLaneIndex);

		// A zero scale hides the label until UpdateIndicator gives it a size.
		positionText.transform.parent.localScale = Vector3.zero;
		positionText.Text = String.Empty;
	}

	void OnDestroy()
	{
		positionText = null;
		Steering = null;
	}

	void Update()
	{
		GameSingleton gameSingleton = GameSingleton.Instance;

		// Update level
		float fVisualCPDelta;
		IVehicle playerVehicle = (IVehicle)gameSingleton.gameState.playerObj.GetComponent(typeof(IVehicle));
		// Z holds the path index, so this is positive when the player is ahead.
		float fPathIndexDelta = playerVehicle.Position.z - Steering.Position.z;

		fVisualCPDelta = fPathIndexDelta;
		// Dividing by 2^subdivision converts the gap to visual control points; at subdivision 2, a
		// gap of 40 becomes 10.
		fVisualCPDelta /= Mathf.Pow(2.0f, gameSingleton.pathAdapter.VisualSubdivisionLevel);
		UpdateLevel(gameSingleton.config, fVisualCPDelta);

		// Update speed
		UpdateSpeedRatio(fPathIndexDelta, playerVehicle.Position.x - Steering.Position.x);
		// With ratio 0.8, an average of 30 and a delta of 5, this gives 28; the following line
		// takes 5% off per ID, so ID 2 ends up at 25.2.
		float fAISpeed = m_fSpeedRatio * (gameSingleton.config.playerAverageSpeed + m_currentData.speedDelta);

		// Make the furthest character a little slower
		fAISpeed *= 1.0f - 0.05f * ID;

		// Overwrite the steering speed.
		// This will make the wiggle animation of the 3d model look the
		// character is steering smoothly even though it is just moving forward.
		Steering.MaxSpeed = fAISpeed * gameSingleton.pathAdapter.meter2VisualPathIndex;

		UpdateIndicator();

	}

	public void UpdateIndicator()
	{
		// Ranking is indexed by ID; a rank of -1 leaves the label unscaled.
		int rank = GameSingleton.Instance.gameState.Ranking[ID];
		if (rank != Rank)
		{
			Rank = rank;
			if (positionText)
				positionText.Text = rank.ToString();
		}
		// Distance is clamped to 0..150 and mapped to a scale of 0.5..4; at 75 the scale is 2.25.
		if (Rank != -1 && m_fDistanceToPlayer >= 0 && positionText)
			positionText.transform.parent.localScale = Vector3.one * Mathf.Lerp(0.5f, 4.0f, Mathf.InverseLerp(0.0f, 150.0f, Mathf.Clamp(m_fDistanceToPlayer, 0.0f, 150.0f)));
	}

	#endregion

	#region private methods

	void UpdateSpeedRatio(float fPathIndexDelta, float fLaneIndexDelta)
	{
		// The previous frame's state lets the code below tell when smoking starts or ends.
		Boolean bBeSmoking = m_bIsSmoked;	// Smocked in old frame

		lwCar_Gameplay playerComponent = GameSingleton.Instance.gameState.playerObj.GetComponent<lwCar_Gameplay>();
		// Smoke applies only when the player is smoking, is ahead by less than the zone length,
		// and is within the lane half-width.
		if (playerComponent.isSmoking
			// player is just ahead
			&&
			(0 < fPathIndexDelta && fPathIndexDelta < m_fDriftSmokeMinPathIndexDelta)
			// otherwise no interaction
			&&
			Mathf.Abs(fLaneIndexDelta) < m_fDriftSmokeLaneIndexDelta)
		{
			// Lerping by deltaTime moves the ratio part of the way toward 0.6 each frame rather
			// than jumping there.
			m_fSpeedRatio = Mathf.Lerp(m_fSpeedRatio, 0.6f, Time.deltaTime);
			m_bIsSmoked = true;
		}
		else
		{
			m_fSpeedRatio = Mathf.Lerp(m_fSpeedRatio, 1.0f, Time.deltaTime);
			m_bIsSmoked = false;
		}

		// On entering smoke the player is told it started; on leaving, the player gets the total
		// duration and the counter resets.
		if (bBeSmoking)		// Smoked
		{
			if (m_bIsSmoked)
			{
				m_fSmokedDuraton += Time.deltaTime;
			}
			else
			{
				playerComponent.AISmokedFinished(m_fSmokedDuraton);
				m_fSmokedDuraton = 0.0f;
			}
		}
		else
		{
			if (m_bIsSmoked)
			{
				// The count starts with the frame in which smoke began.
				m_fSmokedDuraton = Time.deltaTime;
				playerComponent.AISmokedStarted();
			}
		}
	}

	/// <summary>
	/// The timers need consecutive frames past a threshold, and a level change resets its own
	/// timer, so each further step needs a fresh full window.
	/// </summary>
	void UpdateLevel(GameConfig config, float fPlayerControlPointDelta)
	{
		// Do we need to change level?
		if (fPlayerControlPointDelta >= m_currentData.levelUpThreshold)
		{
			m_fAccTimeUp += Time.deltaTime;
			m_fAccTimeDown = 0;
		}
		else if (fPlayerControlPointDelta <= m_currentData.levelDownThreshold)
		{
			m_fAccTimeDown += Time.deltaTime;
			m_fAccTimeUp = 0;
		}
		else
		{
			m_fAccTimeUp = 0;
			m_fAccTimeDown = 0;
		}

		// Now change level if condition is fullfiled
		if (m_fAccTimeUp >= m_currentData.levelUpDeltaTime
			&& m_nCurrentLevel < m_nEndLevel)
		{
			// The Level setter loads the next level's data.
			Level++;
			m_fAccTimeUp = 0;
		}
		else if (m_fAccTimeDown >= m_currentData.levelDownDeltaTime
			&& m_nCurrentLevel > m_nStartLevel)
		{
			Level--;
			m_fAccTimeDown = 0;
		}
	}

	System.Collections.IEnumerator Accident()
	{
		while (true)
		{
			yield return new WaitForSeconds(10.0f);
		}
	}

    #endregion
}
