/*
 * Builds in code the two data assets that are loaded by name. The asset holder gets per-car
 * prices, colours, stickers and prefabs, a free run for each track, the cups with their races, and
 * the shared prefabs, materials and audio clips. The tuning config gets the upgrade steps, the AI
 * levels and the layer masks. CreateRace fills each race's star goals and CreateUpgrades fills
 * each upgrade's levels.
 */
using UnityEngine;

/// <summary>
/// The values of the game's data assets, AssetHolder and GameConfig: cars and prices, tracks, cups,
/// races and their goals, upgrades and tuning. Chosen so that a new player can afford the second car
/// after a few races and every cup can be opened in turn.
/// </summary>
public static class GameData
{
	public const int CUP_COUNT = 4;
	public const int CUP_RACE_COUNT = 3;

	/// <summary>
	/// Indexed by car. CreateAssetHolder reads it for cars 0 to CAR_COUNT-1, so it needs at least
	/// CAR_COUNT entries.
	/// </summary>
	static readonly int[] s_carPrices = { 0, 4000, 9000, 16000, 25000 };
	static readonly int[] s_stickerPrices = { 200, 300, 400, 500, 600 };
	static readonly int[] s_upgradePrices = { 500, 1200, 2500 };	// levels 1 to 3

	public static AssetHolder CreateAssetHolder()
	{
		AssetHolder assets = ScriptableObject.CreateInstance<AssetHolder>();
		assets.name = "AssetHolder";
		int nCarCount = GameContext.CAR_COUNT;

		assets.Car_Custom = new CarCustom();
		assets.Car_Custom.carPrices = new CarPriceData[nCarCount];
		assets.Car_Custom.carColors = new CarColors[nCarCount];
		// The sticker sets of all cars share one flat array, car by car. With 3 stickers per car,
		// car 2's sticker 1 is at index 2*3+1 = 7.
		assets.StickerSets = new StickerSet[nCarCount * GameContext.STICKER_COUNT];
		assets.MenuCars = new GameObject[nCarCount];
		assets.PlayableCars = new GameObject[nCarCount];
		for(int nCar = 0; nCar < nCarCount; ++nCar)
		{
			CarPriceData price = new CarPriceData();
			price.CarPrice = s_carPrices[nCar];
			// Each car gets its own copies of the sticker and upgrade price arrays. Changing one
			// car's prices leaves the other cars and the static tables unchanged.
			price.StickerPrices = (int[])s_stickerPrices.Clone();
			price.UpgradePrices = new int[GameContext.UPGRADE_COUNT][];
			for(int nUpgrade = 0; nUpgrade < GameContext.UPGRADE_COUNT; ++nUpgrade)
				price.UpgradePrices[nUpgrade] = (int[])s_upgradePrices.Clone();
			assets.Car_Custom.carPrices[nCar] = price;

			CarColors colors = new CarColors();
			colors.ColorArray = new Color[] { Color.red, Color.blue, Color.yellow, Color.green, Color.white, Color.black };
			colors.nDefaultColorIndex = 0;
			assets.Car_Custom.carColors[nCar] = colors;

			for(int nSticker = 0; nSticker < GameContext.STICKER_COUNT; ++nSticker)
			{
				StickerSet sticker = new StickerSet();
				sticker.texture = new Texture2D(4, 4);
				assets.StickerSets[nCar * GameContext.STICKER_COUNT + nSticker] = sticker;
			}

			assets.MenuCars[nCar] = GamePrefabs.CreateMenuCar(nCar);
			assets.PlayableCars[nCar] = GamePrefabs.CreatePlayableCar(nCar);
		}

		// The cast back to TrackID relies on the enum's values running from 0 to its count minus
		// 1.
		int nTrackCount = System.Enum.GetValues(typeof(TrackID)).Length;
		assets.TrackConfigs = new GameObject[nTrackCount];
		assets.FreeRunConfigs = new RaceConfig[nTrackCount];
		for(int nTrack = 0; nTrack < nTrackCount; ++nTrack)
		{
			assets.TrackConfigs[nTrack] = RacePrefabs.CreateTrack((TrackID)nTrack);
			// Every track gets a free-run race at medium difficulty and level 1.
			assets.FreeRunConfigs[nTrack] = CreateRace((TrackID)nTrack, AIDifficulty.Medium, 1);
		}

		assets.CupConfigs = new CupConfig[CUP_COUNT];
		// The first cup costs nothing; each later cup costs more than the one before.
		int[] cupPrices = { 0, 3000, 6000, 10000 };
		for(int nCup = 0; nCup < CUP_COUNT; ++nCup)
		{
			CupConfig cup = new CupConfig();
			cup.m_nPriceToUnlock = cupPrices[nCup];
			cup.m_Races = new RaceConfig[CUP_RACE_COUNT];
			for(int nRace = 0; nRace < CUP_RACE_COUNT; ++nRace)
			{
				// Races walk through the tracks in order across the cups, wrapping round. With 5
				// tracks, cup 1's race 2 is race 5 overall and gets track 5 % 5 = 0. Difficulty
				// follows the cup index but stops at enum value 2, so the last two cups share it,
				// while the level keeps rising with the cup.
				TrackID track = (TrackID)((nCup * CUP_RACE_COUNT + nRace) % nTrackCount);
				cup.m_Races[nRace] = CreateRace(track, (AIDifficulty)Mathf.Min(nCup, 2), nCup);
			}
			assets.CupConfigs[nCup] = cup;
		}

		assets.AI_Prefab = RacePrefabs.CreateAI();
		assets.Camera_Prefab = RacePrefabs.CreateCamera();
		assets.FinishLine_Prefab = RacePrefabs.CreateFinishLine();
		assets.SkidmarksPrefab = RacePrefabs.CreateEmpty("Skidmarks");
		assets.HardShadow_Prefab = RacePrefabs.CreateShadow("HardShadow");
		assets.ProjShadow_Prefab = RacePrefabs.CreateShadow("ProjShadow");
		assets.SoftShadow_Prefab = RacePrefabs.CreateShadow("SoftShadow");
		assets.ExplosionPrefab = RacePrefabs.CreateEmpty("Explosion");
		assets.SplinterPrefab = RacePrefabs.CreateEmpty("Splinter");
		assets.PoliceBlock_Prefab = RacePrefabs.CreatePoliceBlock();
		assets.BonusTruck_Prefab = RacePrefabs.CreateBonusTruck();
		assets.DefaultRoad_Material = RacePrefabs.CreateMaterial("DefaultRoad");
		assets.DefaultTunnel_Material = RacePrefabs.CreateMaterial("DefaultTunnel");
		assets.ConcreteBorder_Material = RacePrefabs.CreateMaterial("ConcreteBorder");
		assets.SlideWall_Material = RacePrefabs.CreateMaterial("SlideWall");
		assets.InvisibleWall_Material = RacePrefabs.CreateMaterial("InvisibleWall");
		assets.CarClipsArray_Prefab = new Clips[nCarCount];
		for(int nCar = 0; nCar < nCarCount; ++nCar)
			assets.CarClipsArray_Prefab[nCar] = RacePrefabs.CreateCarClips(nCar);

		// There is one clip per SFX value, so an SFX value read as an int indexes its clip.
		assets.SFXClips = new AudioClip[System.Enum.GetValues(typeof(SFX)).Length];
		for(int i = 0; i < assets.SFXClips.Length; ++i)
			assets.SFXClips[i] = new AudioClip();
		assets.Amb_Beach = new AudioClip();
		assets.Amb_City = new AudioClip();
		assets.Amb_Country = new AudioClip();
		assets.Amb_Desert = new AudioClip();
		assets.Amb_Mountain = new AudioClip();
		return assets;
	}

	/// <summary>
	/// A race on one track. One star for a place on the podium, two for second place with some cash,
	/// three for a win.
	/// </summary>
	static RaceConfig CreateRace(TrackID track, AIDifficulty difficulty, int nLevel)
	{
		RaceConfig race = new RaceConfig();
		race.tracks = new TrackID[] { track };
		race.difficulty = difficulty;
		race.level = nLevel;
		race.Star1Goals = new Goal[] { new Goal(RaceGoal.Ranking, 3) };
		// The cash goal grows with the level: 100 at level 0 and 400 at level 3.
		race.Star2Goals = new Goal[] { new Goal(RaceGoal.Ranking, 2), new Goal(RaceGoal.TotalCash, 100 * (nLevel + 1)) };
		race.Star3Goals = new Goal[] { new Goal(RaceGoal.Ranking, 1) };
		race.StarBountyArray = new int[] { 500, 1000, 2000 };
		race.trafficFactor = 1.0f;
		race.infringementThreshold = 500;
		return race;
	}

	public static GameConfig CreateGameConfig()
	{
		GameConfig config = ScriptableObject.CreateInstance<GameConfig>();
		config.name = "GameConfig";
		config.Upgrade_AccelerationRange = new float[] { 6.0f, 5.5f, 5.0f, 4.5f, 4.0f };
		config.Upgrade_0_BullBarUpgrades = CreateUpgrades(0.05f, 0.0f, 0.0f);
		config.Upgrade_1_RimsUpgrades = CreateUpgrades(0.0f, 0.15f, 0.0f);
		config.Upgrade_2_SpoilerUpgrades = CreateUpgrades(0.0f, 0.1f, 0.05f);
		config.Upgrade_3_TurboUpgrades = CreateUpgrades(0.1f, 0.0f, 0.2f);

		// These give the start and end AI level for difficulty values 0, 1 and 2. All of them stay
		// within the five AIBrainLevels entries built below.
		config.AIDifficultyStartLevel = new int[] { 0, 1, 2 };
		config.AIDifficultyEndLevel = new int[] { 1, 3, 4 };
		config.AIBrainLevels = new AIBrainLevelData[5];
		for(int i = 0; i < config.AIBrainLevels.Length; ++i)
		{
			AIBrainLevelData level = new AIBrainLevelData();
			// The speed delta runs -4, -2, 0, 2, 4 from level 0 to level 4, so level 2 has none.
			level.speedDelta = -4.0f + 2.0f * i;
			level.visibleCrashProbability = 0.1f;
			level.hiddenCrashProbabilityPlayerFirst = 0.05f;
			level.hiddenCrashProbabilityAIFirst = 0.05f;
			level.levelUpThreshold = 4;
			level.levelDownThreshold = 4;
			level.levelUpDeltaTime = 5;
			level.levelDownDeltaTime = 5;
			config.AIBrainLevels[i] = level;
		}
		// The player's car is on "FairingWalls"; the road's walls and obstacles on "Default"; the AIs
		// count as traffic for the player's crashes.
		config.playerLayerMask = 1 << LayerMask.NameToLayer("FairingWalls");
		// The bits of the three layers are OR-ed into one mask.
		config.trafficLayerMask = (1 << LayerMask.NameToLayer("Traffic")) | (1 << LayerMask.NameToLayer("CollidingTraffic")) | (1 << LayerMask.NameToLayer("AI"));
		config.wallsLayerMask = 1 << LayerMask.NameToLayer("Default");
		return config;
	}

	/// <summary>
	/// Levels 0 (none) to 3 of one upgrade, each adding the step to its value. Level n needs 3(n-1)
	/// stars on every car.
	/// </summary>
	static UpgradeConfig[] CreateUpgrades(float fAcceleration, float fHandling, float fTurbo)
	{
		UpgradeConfig[] levels = new UpgradeConfig[GameContext.LEVEL_COUNT];
		for(int nLevel = 0; nLevel < levels.Length; ++nLevel)
		{
			UpgradeConfig level = new UpgradeConfig();
			// Values scale linearly with the level. The turbo upgrade's step of 0.2 gives 0.6 at
			// level 3, and level 0 adds nothing.
			level.Acceleration = fAcceleration * nLevel;
			level.Handling = fHandling * nLevel;
			level.Turbo = fTurbo * nLevel;
			level.StarToUnlockPerCar = new int[GameContext.CAR_COUNT];
			for(int nCar = 0; nCar < GameContext.CAR_COUNT; ++nCar)
				level.StarToUnlockPerCar[nCar] = Mathf.Max(0, 3 * (nLevel - 1));
			levels[nLevel] = level;
		}
		return levels;
	}
}
