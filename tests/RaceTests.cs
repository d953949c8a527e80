using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
	/// <summary>
	/// Taps a control and lets the carousel turn.
	/// </summary>
	static void Go(GameRunner game, string sName)
	{
		game.Tap(sName);
		game.Seconds(1.5f);
	}

	/// <summary>
	/// From a new game to the start of a race: Solo, the mode (FreeRun or Career), the cup if any,
	/// then the race picked twice; inMenu runs first in the menu.
	/// </summary>
	static GameState StartRace(GameRunner game, string sMode, string sCup, string sRace, System.Action inMenu = null)
	{
		game.Start();
		game.RunUntilLevel("menu");
		if(inMenu != null)
			inMenu();
		game.Seconds(2);
		Go(game, "Solo");
		Go(game, sMode);
		if(sCup != null)
			Go(game, sCup);
		game.Tap(sRace + "/InvisibleButton");
		game.Tap(sRace + "/InvisibleButton");
		game.RunUntilLevel("Race");
		game.Seconds(1);
		return GameSingleton.Instance.gameState;
	}

	/// <summary>
	/// One frame of a driver who holds the throttle and steers along the road on its left edge,
	/// clear of the traffic lanes, once past the start grid; with the boost, he brakes into the
	/// bends.
	/// </summary>
	static void Drive(GameState race, bool bBoost)
	{
		DynamicRoad road = GameSingleton.Instance.dynamicRoad;
		NeverEndingPath path = GameSingleton.Instance.pathAdapter;
		Transform car = race.playerObj.transform;
		float fSpeed = race.playerObj.rigidbody.velocity.magnitude;
		PathPoint p = road.PlayerPathPoint;
		int nIndex = Mathf.RoundToInt(road.PlayerPathIndex);
		float fLeft = Vector3.Dot(car.position - p.v3Position, p.v3Left);
		float fWantedLeft = nIndex < 60 ? 0f : 7.5f;
		Vector3 v3Ahead = car.InverseTransformDirection(path.GetPathPoint(nIndex + 2).v3Tangent);
		float fSteering = 2f * (Mathf.Atan2(v3Ahead.x, v3Ahead.z) - Mathf.Clamp(0.1f * (fWantedLeft - fLeft), -0.3f, 0.3f));
		Input.SetAxis("Steering", Mathf.Clamp(fSteering, -1f, 1f) * Mathf.Clamp01(fSpeed / 25f));
		bool bBend = Vector3.Dot(p.v3Tangent, path.GetPathPoint(nIndex + 40).v3Tangent) < 0.996f;
		Input.SetAxis("Boost", bBoost && !bBend && fLeft > 6f ? 1f : 0f);
		Input.SetAxis("Throttle", bBend && fSpeed > 60f ? -1f : 1f);
	}

	[Fact]
	public void FreeRunWithTheThrottleHeldFinishesAndSavesTheBestTime()
	{
		using(GameRunner game = new GameRunner())
		{
			GameState race = StartRace(game, "FreeRun", null, "Race0");
			Assert.NotNull(race);

			for(int i = 0; i < 120 * 60 && race.phase != GameState.Phase.EndOfRace; ++i)
			{
				Drive(race, false);
				game.Frames(1);
			}
			Assert.Equal(GameState.Phase.EndOfRace, race.phase);
			Assert.True(race.Arrived[0]);
			int nRank = race.Ranking[0];
			float fTime = race.ArrivalRaceTime[nRank - 1];

			// The end box shows the rank lines, then the end menu button goes back to the menu.
			for(int i = 0; i < 10 * 60 && !UIInput.TakesInput(game.Find("EndMenuButton")); ++i)
				game.Frames(1);
			string sRankLine = new string[] { "1st", "2nd", "3rd", "4th" }[nRank - 1]
				+ string.Format("   {0:00}:{1:00}.{2:00}", (int)fTime / 60, (int)fTime % 60, (int)(fTime * 100f) % 100);
			Assert.Contains(sRankLine, game.Texts());
			// Outside career the target line is hidden, its title and its sum.
			Assert.Equal(0f, game.Find("Texts/Target").GetComponent<SpriteText>().color.a);
			Assert.Equal(0f, game.Find("Texts/Target_sum").GetComponent<SpriteText>().color.a);
			game.Tap("EndMenuButton");
			game.RunUntilLevel("menu");
			game.Seconds(3);
			Assert.True(UIInput.TakesInput(game.Find("Race0/InvisibleButton")));

			SaveData save = SaveLoad.Load();
			Assert.Equal(fTime, save.freeRun.FreeRunBestTime[0].fTime);
			Assert.Equal(nRank, save.freeRun.FreeRunBestRank[0].nRank);
			Assert.True(save.playerData.Cash >= SaveLoad.STARTING_CASH);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void CareerRaceWonWithTheBoostEarnsItsStarsAndBountyAndGoesBackToTheCup()
	{
		using(GameRunner game = new GameRunner())
		{
			GameState race = StartRace(game, "Career", "Cup-1", "Race0");

			for(int i = 0; i < 120 * 60 && race.phase != GameState.Phase.EndOfRace; ++i)
			{
				Drive(race, true);
				game.Frames(1);
			}
			Assert.Equal(1, race.Ranking[0]);
			// The new stars bring rewards: the rewards button comes first, then the end menu.
			for(int i = 0; i < 20 * 60 && !UIInput.TakesInput(game.Find("RewardsButton")); ++i)
				game.Frames(1);
			game.Tap("RewardsButton");
			Assert.Contains(game.Texts(), t => t.Contains("Turbo - level 2"));
			game.Tap("EndMenuButton");
			game.RunUntilLevel("menu");
			game.Seconds(3);

			Assert.Contains("Rookie Cup : select a race", game.Texts());
			SaveData save = SaveLoad.Load();
			Assert.Equal(3, save.careerData.CareerStarCupCount[0][0]);
			Assert.True(save.playerData.Cash >= SaveLoad.STARTING_CASH + 500 + 1000 + 2000);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void DriftingInFrontOfAnAISmokesItAndPaysTheSmokeCash()
	{
		using(GameRunner game = new GameRunner())
		{
			// Half throttle pulls away too.
			GameState race = StartRace(game, "FreeRun", null, "Race0");
			Input.SetAxis("Throttle", 0.5f);
			for(int i = 0; i < 20 * 60 && race.phase != GameState.Phase.Racing; ++i)
				game.Frames(1);
			game.Seconds(3);
			Assert.True(race.playerObj.GetComponent<lwCar_Gameplay>().speed > 5f);

			// The car put a few metres in front of an AI, at its speed, then drifting from side to
			// side until the AI has driven out of the smoke.
			Transform ai = race.AIs[0].Steering.visual.transform;
			Rigidbody car = race.playerObj.rigidbody;
			car.position = car.transform.position = ai.position + 4f * ai.forward + 0.5f * ai.up;
			car.rotation = car.transform.rotation = ai.rotation;
			car.velocity = ai.rigidbody.velocity;
			Input.SetAxis("Throttle", 0.6f);
			Input.SetAxis("Drift", 1.0f);
			for(int i = 0; i < 20 * 60 && !game.Texts().Any(t => t.Contains("SMOKE")); ++i)
			{
				Input.SetAxis("Steering", i % 90 < 45 ? 1.0f : -1.0f);
				game.Frames(1);
			}
			lwCar_Stats stats = race.playerObj.GetComponent<lwCar_Stats>();
			Assert.NotEqual(0, Mathf.FloorToInt(stats.GetStats(Stats.Smoke)));
			Assert.Contains(game.Texts(), t => t.EndsWith("SMOKE +$" + Mathf.FloorToInt(stats.GetStats(Stats.Smoke))));
			// It stays on the line while the drift goes on or ends.
			game.Seconds(0.5f);
			Assert.Contains(game.Texts(), t => t.Contains("SMOKE +$"));

			// The end box's Smoke line shows the smoke cash.
			Input.SetAxis("Drift", 0.0f);
			for(int i = 0; i < 120 * 60 && race.phase != GameState.Phase.EndOfRace; ++i)
			{
				Drive(race, false);
				game.Frames(1);
			}
			string sSmoke = "$" + Mathf.FloorToInt(stats.GetStats(Stats.Smoke));
			SpriteText smokeLine = game.Find("Texts/Smoke_sum").GetComponent<SpriteText>();
			for(int i = 0; i < 20 * 60 && smokeLine.Text != sSmoke; ++i)
				game.Frames(1);
			Assert.Equal(sSmoke, smokeLine.Text);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void TwoAIsAndTheTopDownViewAtFullBoostRaceOn()
	{
		using(GameRunner game = new GameRunner())
		{
			GameState race = StartRace(game, "FreeRun", null, "Race0", () =>
			{
				GameSingleton.Instance.config.AICount = 2;
				GameSingleton.Instance.context.SetIsMicromachine(true);
			});
			CamSmoothFollow follow = (CamSmoothFollow)Object.FindObjectOfType(typeof(CamSmoothFollow));
			bool bDistanceKept = true;
			for(int i = 0; i < 20 * 60; ++i)
			{
				Drive(race, true);
				game.Frames(1);
				bDistanceKept &= !float.IsNaN(follow.distance);
			}
			Assert.Equal(GameState.Phase.Racing, race.phase);
			Assert.True(bDistanceKept);
			Assert.Contains(game.Texts(), t => t.StartsWith("Pos ") && t.EndsWith("/3"));
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void ACarUnderTheRoadIsPutBackOnItOnce()
	{
		using(GameRunner game = new GameRunner())
		{
			GameState race = StartRacing(game, "Race0");
			game.Seconds(2);
			Rigidbody car = race.playerObj.rigidbody;
			Vector3 v3Under = car.position - 20f * race.playerObj.transform.up;
			car.position = car.transform.position = v3Under;
			for(int i = 0; i < 60 && (car.position - v3Under).magnitude < 10f; ++i)
				game.Frames(1);
			Assert.True((car.position - v3Under).magnitude >= 10f);

			// Put back on the road, it drives on through the fade.
			car.velocity = 20f * race.playerObj.transform.forward;
			game.Frames(5);
			Assert.True(car.velocity.magnitude > 10f);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	/// <summary>
	/// A free run until the race starts, the throttle held.
	/// </summary>
	static GameState StartRacing(GameRunner game, string sRace)
	{
		GameState race = StartRace(game, "FreeRun", null, sRace);
		Input.SetAxis("Throttle", 1.0f);
		for(int i = 0; i < 20 * 60 && race.phase != GameState.Phase.Racing; ++i)
			game.Frames(1);
		return race;
	}

	[Fact]
	public void PoliceCalledPutARoadblockAcrossTheRoadAheadAndPassingItCounts()
	{
		using(GameRunner game = new GameRunner())
		{
			// Seaport: its first segments hold a bonus truck and police roadblocks.
			GameState race = StartRacing(game, "Race1");
			race.isPoliceCalled = true;
			game.Frames(2);
			Assert.Contains("POLICE!", game.Texts());
			PoliceBlockCollider block = EngineHost.SceneObjects().Where(go => go.active)
				.Select(go => go.GetComponent<PoliceBlockCollider>()).Single(b => b != null);
			Assert.Equal(LayerMask.NameToLayer("Traffic"), block.gameObject.layer);
			Assert.NotNull(block.centerOfMass);
			NeverEndingPath path = GameSingleton.Instance.pathAdapter;
			float fBlock = path.LocatePathIndex(block.transform.position, 150f);
			Assert.InRange(fBlock, GameSingleton.Instance.dynamicRoad.PlayerPathIndex + 10f, path.LastPathIndex);
			Assert.True(Mathf.Abs(Vector3.Dot(block.transform.forward, path.GetPathPoint(Mathf.RoundToInt(fBlock)).v3Left)) > 0.99f);

			// The car put on the free side of the road just before it drives past.
			PathPoint p = path.GetPathPoint(Mathf.RoundToInt(fBlock) - 15);
			Rigidbody car = race.playerObj.rigidbody;
			car.position = car.transform.position = p.v3Position + 8f * p.v3Left + 0.5f * p.v3Normal;
			car.rotation = car.transform.rotation = Quaternion.LookRotation(p.v3Tangent, p.v3Normal);
			car.velocity = 45f * p.v3Tangent;
			game.Seconds(2);
			Assert.Equal(0, race.playerObj.GetComponent<lwCar_Stats>().CrashCount);
			Assert.Equal(1, race.playerObj.GetComponent<lwCar_Stats>().PoliceAvoidedCount);
			Assert.Equal(1, GameSingleton.Instance.context.GetSaveGame().successData.nPoliceWithoutAccidentCount);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void DrivingIntoTheBonusTruckPaysTheTruckCash()
	{
		using(GameRunner game = new GameRunner())
		{
			// Seaport: its first segments hold a bonus truck and police roadblocks.
			GameState race = StartRacing(game, "Race1");
			GameObject truck = EngineHost.SceneObjects().Single(go => go.active && go.GetComponentsInChildren<BonusTruckTrigger>().Length == 3);

			// The car put on the truck's lane a few metres behind it, a little faster.
			Rigidbody car = race.playerObj.rigidbody;
			car.position = car.transform.position = truck.transform.position - 22f * truck.transform.forward + 0.5f * truck.transform.up;
			car.rotation = car.transform.rotation = truck.transform.rotation;
			car.velocity = truck.rigidbody.velocity + 10f * truck.transform.forward;
			game.Seconds(2);
			Assert.Equal(GameSingleton.Instance.config.truckCash, race.playerObj.GetComponent<lwCar_Stats>().GetStats(Stats.Truck));
			Assert.Contains(game.Texts(), t => t.StartsWith("BONUS TRUCK"));
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void FlyingOffACrestPaysTheJumpCash()
	{
		using(GameRunner game = new GameRunner())
		{
			// Country: a crest 320 m from the start.
			GameState race = StartRacing(game, "Race4");
			SaveData save = GameSingleton.Instance.context.GetSaveGame();
			for(int i = 0; i < 30 * 60 && save.successData.fMaxAirDistance < 20f; ++i)
			{
				Drive(race, false);
				game.Frames(1);
			}
			SuccessData success = save.successData;
			Assert.True(success.fMaxAirDistance >= 20f);
			Assert.Equal(success.fAirDistance * GameSingleton.Instance.config.jumpCashPerMeter, race.playerObj.GetComponent<lwCar_Stats>().GetStats(Stats.Jump), 2);
			Assert.Contains(game.Texts(), t => t.StartsWith("JUMP +$"));
			Assert.Contains("HUGE JUMP!", game.Texts());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void DrivingIntoAnObstacleCrashesTheCar()
	{
		using(GameRunner game = new GameRunner())
		{
			// City: an obstacle left of the centre line 260 m from the start.
			GameState race = StartRacing(game, "Race2");
			RoadObstacle obstacle = EngineHost.SceneObjects().Where(go => go.active)
				.Select(go => go.GetComponent<RoadObstacle>()).First(o => o != null);

			// The car put on the obstacle's lane a little way before it.
			Rigidbody car = race.playerObj.rigidbody;
			car.position = car.transform.position = obstacle.transform.position - 25f * obstacle.transform.forward;
			car.rotation = car.transform.rotation = obstacle.transform.rotation;
			car.velocity = 40f * obstacle.transform.forward;
			game.Seconds(1);
			Assert.True(race.playerObj.GetComponent<lwCar_Gameplay>().bUsedInCutScene);
			Assert.NotEqual(0, race.playerObj.GetComponent<lwCar_Stats>().CrashCount);
			Assert.Contains("CRASH!", game.Texts());
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
