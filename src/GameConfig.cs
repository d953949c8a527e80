using UnityEngine;

/// <summary>
/// The game's tuning, loaded once with Resources.Load("GameConfig"): AI, upgrades, boost and the
/// cash that each trick earns. Tables are indexed by car, upgrade level or AI level.
/// </summary>
public class GameConfig : ScriptableObject
{
	// AI
	public int AICount = 3;
	public float AICrashDuration = 2.0f;
	public AIBrainLevelData[] AIBrainLevels;
	public int[] AIDifficultyStartLevel;
	public int[] AIDifficultyEndLevel;
	public float playerAverageSpeed = 30.0f;

	// Layers
	public int playerLayerMask;
	public int trafficLayerMask;
	public int wallsLayerMask;

	// Decor
	public int visiblePropsSegmentCount = 4;
	public int propsCountPerSegment = 2;

	// Upgrades, indexed by level (0: none)
	public float[] Upgrade_AccelerationRange;
	public UpgradeConfig[] Upgrade_0_BullBarUpgrades;
	public UpgradeConfig[] Upgrade_1_RimsUpgrades;
	public UpgradeConfig[] Upgrade_2_SpoilerUpgrades;
	public UpgradeConfig[] Upgrade_3_TurboUpgrades;

	// Boost
	public int startExtraBoostCount = 1;
	public float boostConsumption = 0.25f;
	public float boostGainPerDriftSecond = 0.1f;
	public float boostGainPerJumpSecond = 0.1f;
	public float boostGainPerBacktrackSecond = 0.05f;
	public float boostGainPerStickSecond = 0.05f;
	public float boostGainPerSmokeSecond = 0.1f;
	public float boostGainPerDodge = 0.05f;

	// Cash
	public float driftCashPerMeter = 2.0f;
	public float jumpCashPerMeter = 5.0f;
	public float smokeCashPerSecond = 20.0f;
	public float stickCashPerSecond = 10.0f;
	public float dodgeCash = 50.0f;
	public float truckCash = 500.0f;

	// Drift smoke
	public float driftSmokeMaxTime = 2.0f;
	public float driftSmokeAmountThreshold = 0.5f;
	public float driftSmokeMinDistance = 10.0f;
	public float driftSmokeRadius = 3.0f;
}
