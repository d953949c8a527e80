using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the race's prefab files hold, built in code in their plainest form: the tracks, the
/// player's car, the AI, the camera, the finish line, the HUD, shadows, effects and the car sounds.
/// Only the objects, components and values that the scripts look up. Built as assets: they live
/// outside the levels.
/// </summary>
public static class RacePrefabs
{
	// Control points after the finish line, where the cars stop on the road.
	const int RUNOFF_CONTROL_POINTS = 6;

	// The environment of each track, indexed by TrackID.
	static readonly Environment[] s_environments =
		{ Environment.Beach, Environment.Seaport, Environment.City, Environment.Desert, Environment.Country, Environment.Mountain };

	/// <summary>
	/// A track: its config with the control points read from Resources/Tracks/NAME (one control
	/// point a line: x y z roll width wallHeight, in metres and degrees; a line
	/// "segment S field value ..." sets SegmentData fields of segment S), the finish line a few
	/// control points before the end, and the main light.
	/// </summary>
	public static GameObject CreateTrack(TrackID track)
	{
		using(EngineHost.PrefabScope())
		{
			GameObject go = new GameObject("Track_" + track);
			TrackConfig config = go.AddComponent<TrackConfig>();
			config.TrackAsset = LoadTrackData(track.ToString());
			int nFinish = config.TrackAsset.controlPointDataArray.Length - 1 - RUNOFF_CONTROL_POINTS;
			config.finishSegmentIndex = nFinish / PathService.ControlPointsPerSegment;
			config.finishControlPointIndex = nFinish % PathService.ControlPointsPerSegment;
			config.environment = s_environments[(int)track];
			config.glowIntensity = 0.5f;
			config.glowTint = new Color(1f, 1f, 1f, 0f);
			config.contrastLimitMin = 0.2f;
			config.contrastLimitMax = 0.6f;

			GameObject light = new GameObject("MainLight");
			light.AddComponent<Light>();
			light.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
			config.MainLight = light;
			return go;
		}
	}

	static TrackData LoadTrackData(string sName)
	{
		TextAsset text = (TextAsset)Resources.Load("Tracks/" + sName, typeof(TextAsset));
		List<ControlPointData> points = new List<ControlPointData>();
		List<SegmentData> segments = new List<SegmentData>();
		foreach(string sLine in text.text.Split('\n'))
		{
			string[] values = sLine.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if(values.Length > 1 && values[0] == "segment")
			{
				int nSegment = int.Parse(values[1], CultureInfo.InvariantCulture);
				while(segments.Count <= nSegment)
					segments.Add(new SegmentData());
				for(int i = 2; i + 1 < values.Length; i += 2)
				{
					FieldInfo field = typeof(SegmentData).GetField(values[i]);
					field.SetValue(segments[nSegment], field.FieldType.IsEnum ? Enum.Parse(field.FieldType, values[i + 1])
						: Convert.ChangeType(values[i + 1], field.FieldType, CultureInfo.InvariantCulture));
				}
				continue;
			}
			if(values.Length < 6 || values[0].StartsWith("#"))
				continue;
			ControlPointData point = new ControlPointData();
			point.position = new Vector3(ParseFloat(values[0]), ParseFloat(values[1]), ParseFloat(values[2]));
			point.rotation = Quaternion.Euler(0f, 0f, ParseFloat(values[3]));
			point.width = ParseFloat(values[4]);
			point.wallHeight = ParseFloat(values[5]);
			points.Add(point);
		}

		TrackData data = ScriptableObject.CreateInstance<TrackData>();
		data.name = "Track_" + sName;
		data.controlPointDataArray = points.ToArray();
		data.segmentDataArray = segments.ToArray();
		data.requiredObstacles = new Obstacle[0];
		return data;
	}

	static float ParseFloat(string sValue)
	{
		return float.Parse(sValue, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The car the player drives: a body on four ray-cast wheels with the gameplay, control,
	/// upgrades, effects, stats and custom scripts; the camera anchors; the fairing capsules that
	/// hit walls and cars; a larger trigger that counts the cars dodged; sparks, boost exhausts, drift
	/// smoke and head lights.
	/// </summary>
	public static GameObject CreatePlayableCar(int nCar)
	{
		using(EngineHost.PrefabScope())
		{
			GameObject car = new GameObject("Car" + nCar);
			car.layer = LayerMask.NameToLayer("FairingWalls");
			Rigidbody body = car.AddComponent<Rigidbody>();
			body.mass = 1100f;
			car.AddComponent<ConstantForce>();
			BoxCollider box = car.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 0.35f, 0f);
			box.size = new Vector3(1.8f, 0.8f, 4.2f);

			lwCar_Gameplay gameplay = car.AddComponent<lwCar_Gameplay>();
			// A grounded car slower than 0.1 m/s is held in place each physics step, so the motor
			// must give the weakest car (Upgrade_AccelerationRange 6) more than 5 m/s² from rest.
			gameplay.LowSpeedMotorForce = 12f;
			// Boost adds 20 * fixed step * force of speed each step up to the boost speed, so the
			// force keeps a step well under the last 1 m/s where the boost fades out.
			gameplay.BoostForce = 1.0f;
			gameplay.TurboExtraForce = 0.5f;
			car.AddComponent<lwCar_Stats>();
			lwCar_Custom custom = car.AddComponent<lwCar_Custom>();
			car.AddComponent<VehicleAdapter>();
			car.AddComponent<NetworkCar>();

			lwCar_Control control = car.GetComponent<lwCar_Control>();
			control.WheelFL = AddWheel(car, "WheelFL", -0.8f, 1.3f);
			control.WheelFR = AddWheel(car, "WheelFR", 0.8f, 1.3f);
			control.WheelRL = AddWheel(car, "WheelRL", -0.8f, -1.3f);
			control.WheelRR = AddWheel(car, "WheelRR", 0.8f, -1.3f);
			control.CenterOfMass = AddChild(car, "CenterOfMass", Vector3.zero).transform;

			// The visible car: body, upgrade parts and exhaust flames.
			GameObject visual = AddChild(car, "VisualRoot", Vector3.zero);
			MeshRenderer bodyRenderer = visual.AddComponent<MeshRenderer>();
			bodyRenderer.sharedMaterial = CreateMaterial("CarBody");
			custom.BodyRenderers = new Renderer[] { bodyRenderer };
			custom.StickerRenderer = AddPart(visual, "Sticker", Vector3.zero).renderer;
			gameplay.VisualRoot = visual.transform;

			lwCar_Upgrades upgrades = car.GetComponent<lwCar_Upgrades>();
			upgrades.Bull_bars = AddPart(visual, "Bull_bars", new Vector3(0f, 0.2f, 2.2f));
			upgrades.Turbo = AddPart(visual, "Turbo", new Vector3(0f, 0.7f, 0.5f));
			upgrades.Spoiler = AddPart(visual, "Spoiler", new Vector3(0f, 0.9f, -2f));
			upgrades.Wheel_FL_N = AddPart(visual, "Wheel_FL_N", new Vector3(-0.8f, 0f, 1.3f));
			upgrades.Wheel_FR_N = AddPart(visual, "Wheel_FR_N", new Vector3(0.8f, 0f, 1.3f));
			upgrades.Wheel_RL_N = AddPart(visual, "Wheel_RL_N", new Vector3(-0.8f, 0f, -1.3f));
			upgrades.Wheel_RR_N = AddPart(visual, "Wheel_RR_N", new Vector3(0.8f, 0f, -1.3f));
			upgrades.Wheel_FL_U = AddPart(visual, "Wheel_FL_U", new Vector3(-0.8f, 0f, 1.3f));
			upgrades.Wheel_FR_U = AddPart(visual, "Wheel_FR_U", new Vector3(0.8f, 0f, 1.3f));
			upgrades.Wheel_RL_U = AddPart(visual, "Wheel_RL_U", new Vector3(-0.8f, 0f, -1.3f));
			upgrades.Wheel_RR_U = AddPart(visual, "Wheel_RR_U", new Vector3(0.8f, 0f, -1.3f));

			lwCar_FX fx = car.GetComponent<lwCar_FX>();
			fx.lightTrails = new TrailRenderer[0];
			fx.speedTrails = new TrailRenderer[0];
			fx.m_LeftBoostExhaust = AddPart(visual, "BoostExhaustL", new Vector3(-0.4f, 0.1f, -2.2f)).transform;
			fx.m_RightBoostExhaust = AddPart(visual, "BoostExhaustR", new Vector3(0.4f, 0.1f, -2.2f)).transform;
			fx.m_LeftBoostParticles = AddChild(visual, "BoostParticlesL", new Vector3(-0.4f, 0.1f, -2.3f)).AddComponent<ParticleEmitter>();
			fx.m_RightBoostParticles = AddChild(visual, "BoostParticlesR", new Vector3(0.4f, 0.1f, -2.3f)).AddComponent<ParticleEmitter>();
			GameObject smoke = AddChild(car, "DriftSmoke", new Vector3(0f, 0.1f, -1.8f));
			fx.driftSmokeParticles = smoke.AddComponent<ParticleEmitter>();
			smoke.AddComponent<ParticleRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
			fx.leftLight = AddLight(car, "HeadLightL", -0.6f);
			fx.rightLight = AddLight(car, "HeadLightR", 0.6f);

			GameObject sparks = AddChild(car, "Sparks", Vector3.zero);
			sparks.AddComponent<ParticleEmitter>();
			sparks.AddComponent<Sparks>();

			// Camera anchors: in-car, on the bonnet, looking back and from the side.
			gameplay.FixedCamPos = AddChild(car, "FixedCamPos", new Vector3(0f, 0.8f, 0.2f)).transform;
			gameplay.FixedCamPosFront = AddChild(car, "FixedCamPosFront", new Vector3(0f, 0.6f, 1.8f)).transform;
			gameplay.FixedCamRetro = AddChild(car, "FixedCamRetro", new Vector3(0f, 0.9f, 0.5f)).transform;
			gameplay.FixedCamRetro.localRotation = Quaternion.Euler(0f, 180f, 0f);
			gameplay.FixedCamProfile = AddChild(car, "FixedCamProfile", new Vector3(4f, 0.7f, 0f)).transform;
			gameplay.FixedCamProfile.localRotation = Quaternion.Euler(0f, -90f, 0f);

			// Fairing: the capsules that meet walls and cars (moved off the cars' layers while the
			// car blinks after a respawn).
			AddFairing(car, "FairingL", -0.45f);
			AddFairing(car, "FairingR", 0.45f);

			GameObject dodge = AddChild(car, "DodgeTrigger", Vector3.zero);
			BoxCollider dodgeBox = dodge.AddComponent<BoxCollider>();
			dodgeBox.isTrigger = true;
			dodgeBox.center = new Vector3(0f, 0.5f, 0f);
			dodgeBox.size = new Vector3(5f, 1.6f, 7f);
			dodge.AddComponent<DodgeTrigger>();
			return car;
		}
	}

	static lwCar_Wheel AddWheel(GameObject car, string sName, float x, float z)
	{
		GameObject go = AddChild(car, sName, new Vector3(x, 0f, z));
		WheelCollider wheel = go.AddComponent<WheelCollider>();
		wheel.radius = 0.35f;
		wheel.suspensionDistance = 0.2f;
		JointSpring spring = wheel.suspensionSpring;
		spring.spring = 35000f;
		spring.damper = 4500f;
		wheel.suspensionSpring = spring;
		return go.AddComponent<lwCar_Wheel>();
	}

	static Light AddLight(GameObject car, string sName, float x)
	{
		Light light = AddChild(car, sName, new Vector3(x, 0.3f, 2.1f)).AddComponent<Light>();
		light.enabled = false;
		return light;
	}

	static void AddFairing(GameObject car, string sName, float x)
	{
		GameObject go = AddChild(car, sName, new Vector3(x, 0.4f, 0f));
		go.layer = LayerMask.NameToLayer("FairingWalls");
		CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
		capsule.direction = 2;
		capsule.radius = 0.45f;
		capsule.height = 4.2f;
	}

	/// <summary>
	/// The wheel pivots that the AI's visual looks up in a menu car (Pivot_FL/avG and so on).
	/// </summary>
	public static void AddWheelPivots(GameObject car)
	{
		AddChild(AddChild(car, "Pivot_FL", new Vector3(-0.8f, 0.35f, 1.3f)), "avG", Vector3.zero);
		AddChild(AddChild(car, "Pivot_FR", new Vector3(0.8f, 0.35f, 1.3f)), "avD", Vector3.zero);
		AddChild(AddChild(car, "Pivot_RL", new Vector3(-0.8f, 0.35f, -1.3f)), "arG", Vector3.zero);
		AddChild(AddChild(car, "Pivot_RR", new Vector3(0.8f, 0.35f, -1.3f)), "arD", Vector3.zero);
	}

	/// <summary>
	/// An AI racer: the logic car (brain and steering in traffic space, a kinematic body) and, beside
	/// it, the physical body on the "AI" layer hung on it by a joint, which gets a menu car as its
	/// visual, with the rank marker above it.
	/// </summary>
	public static GameObject CreateAI()
	{
		using(EngineHost.PrefabScope())
		{
			GameObject ai = new GameObject("AI");
			GameObject logic = AddChild(ai, "SteeringAI", Vector3.zero);
			AIBrain brain = logic.AddComponent<AIBrain>();
			SteeringAI steering = logic.GetComponent<SteeringAI>();

			GameObject visual = AddChild(ai, "AIVisual", Vector3.zero);
			visual.layer = LayerMask.NameToLayer("AI");
			visual.AddComponent<Rigidbody>().mass = 1100f;
			visual.AddComponent<FixedJoint>().connectedBody = logic.rigidbody;
			// The body's collider is a child: the player's slipstream finds the AIVisual on the
			// parent of the collider it hits.
			GameObject hull = AddChild(visual, "Body", new Vector3(0f, 0.85f, 0f));
			hull.layer = visual.layer;
			hull.AddComponent<BoxCollider>().size = new Vector3(1.8f, 1.4f, 4.2f);
			steering.visual = visual.AddComponent<AIVisual>();
			visual.AddComponent<AICollider>().steering = steering;

			GameObject marker = AddChild(visual, "Marker", new Vector3(0f, 2.5f, 0f));
			GameObject text = AddChild(marker, "PositionText", Vector3.zero);
			brain.positionText = text.AddComponent<SpriteText>();
			text.AddComponent<YUpBillboard>();
			return ai;
		}
	}

	/// <summary>
	/// A police roadblock: a police car's body on the traffic layer (a kinematic body, its box, the
	/// "CoM" child and the PoliceBlockCollider) that the traffic manager parks across the road.
	/// </summary>
	public static GameObject CreatePoliceBlock()
	{
		using(EngineHost.PrefabScope())
		{
			GameObject block = new GameObject("PoliceBlock");
			block.layer = LayerMask.NameToLayer("Traffic");
			Rigidbody body = block.AddComponent<Rigidbody>();
			body.mass = 1500f;
			body.isKinematic = true;
			BoxCollider box = block.AddComponent<BoxCollider>();
			box.size = new Vector3(2f, 1.5f, 4.5f);
			box.center = new Vector3(0f, 0.75f, 0f);
			AddChild(block, "CoM", new Vector3(0f, 0.5f, 0f));
			block.AddComponent<PoliceBlockCollider>();
			return block;
		}
	}

	/// <summary>
	/// The bonus truck's visual body, a traffic visual hung on its logic car by a joint: the cab in
	/// front (the traffic collider's box) and behind it the open loading bay with the triggers the
	/// player drives into: the entry at the back, the activation further in and the stuck test
	/// over the bay.
	/// </summary>
	public static GameObject CreateBonusTruck()
	{
		using(EngineHost.PrefabScope())
		{
			GameObject truck = new GameObject("BonusTruck");
			truck.layer = LayerMask.NameToLayer("Traffic");
			truck.AddComponent<Rigidbody>().mass = 8000f;
			BoxCollider box = truck.AddComponent<BoxCollider>();
			box.size = new Vector3(2.5f, 3f, 4f);
			box.center = new Vector3(0f, 1.5f, 0f);
			truck.AddComponent<FixedJoint>();
			TrafficVisual visual = truck.AddComponent<TrafficVisual>();
			visual.frontWheels = new Transform[] { AddChild(truck, "Wheel_FL", new Vector3(-1f, 0.5f, 0f)).transform, AddChild(truck, "Wheel_FR", new Vector3(1f, 0.5f, 0f)).transform };
			visual.backWheels = new Transform[] { AddChild(truck, "Wheel_RL", new Vector3(-1f, 0.5f, -10f)).transform, AddChild(truck, "Wheel_RR", new Vector3(1f, 0.5f, -10f)).transform };
			visual.headLights = new GameObject[] { AddChild(truck, "HeadLights", new Vector3(0f, 0.5f, 2f)) };
			visual.tailLights = new GameObject[] { AddChild(truck, "TailLights", new Vector3(0f, 0.5f, -12f)) };
			truck.AddComponent<TrafficCollider>();
			AddTruckTrigger(truck, BonusTruckTrigger.TriggerEvent.Enter, -11f, 2f);
			AddTruckTrigger(truck, BonusTruckTrigger.TriggerEvent.Activate, -5f, 2f);
			AddTruckTrigger(truck, BonusTruckTrigger.TriggerEvent.Test, -7f, 8f);
			return truck;
		}
	}

	static void AddTruckTrigger(GameObject truck, BonusTruckTrigger.TriggerEvent triggerEvent, float z, float fLength)
	{
		GameObject go = AddChild(truck, "Trigger" + triggerEvent, new Vector3(0f, 1.5f, z));
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(2.5f, 3f, fLength);
		go.AddComponent<BonusTruckTrigger>().triggerEvent = triggerEvent;
	}

	/// <summary>
	/// The race camera: the chase scripts, the image effects that the tracks tune, and the audio
	/// listener with its two sources (ambiance, then SFX).
	/// </summary>
	public static GameObject CreateCamera()
	{
		using(EngineHost.PrefabScope())
		{
			GameObject camera = new GameObject("RaceCamera");
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioListener>();
			camera.AddComponent<AudioSource>();
			camera.AddComponent<AudioSource>();
			camera.AddComponent<MotionBlur>();
			camera.AddComponent<GlowEffect>();
			camera.AddComponent<ContrastStretchEffect>();
			camera.AddComponent<BloomAndLensFlares>();
			camera.AddComponent<CamSmoothFollow>();
			camera.AddComponent<CZCamera>();
			return camera;
		}
	}

	/// <summary>
	/// The finish line: a trigger two lanes wide (GameState scales it to the road width).
	/// </summary>
	public static GameObject CreateFinishLine()
	{
		using(EngineHost.PrefabScope())
		{
			GameObject line = new GameObject("FinishLine");
			BoxCollider box = line.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.center = new Vector3(0f, 3f, 0f);
			box.size = new Vector3(7f, 6f, 2f);
			line.AddComponent<FinishLineTrigger>();
			return line;
		}
	}

	/// <summary>
	/// The in-race HUD; it makes its labels itself. Beside them, the end box: the rank lines
	/// (EndBoxRankText, active: it finds the panel in Awake) and the panel, inactive until the rank
	/// lines are shown (EndBoxTexts on a GUI9Box frame): the cash lines in "Texts", the six title
	/// boxes with the names, times and underlines of the four cars, the stars in the cup goals, and
	/// the end menu, rewards and restart buttons in the last box.
	/// </summary>
	public static GameObject CreateHud()
	{
		using(EngineHost.PrefabScope())
		{
			GameObject hud = new GameObject("HUDAnuman");
			Hud hudScript = hud.AddComponent<Hud>();

			// The player's rank line and the cash line being counted are coloured (the default
			// colour is transparent).
			EndBoxRankText rank = AddChild(hud, "EndBoxRank", Vector3.zero).AddComponent<EndBoxRankText>();
			rank.m_PlayerRankColor = Color.yellow;
			rank.m_RankArray = new SpriteText[4];
			for(int i = 0; i < 4; ++i)
				rank.m_RankArray[i] = AddChild(rank.gameObject, "Rank" + (i + 1), Vector3.zero).AddComponent<SpriteText>();

			GameObject panel = AddChild(hud, "EndBoxPanel", Vector3.zero);
			EndBoxTexts texts = panel.AddComponent<EndBoxTexts>();
			GUI9Box box = panel.AddComponent<GUI9Box>();
			box.m_nineparts = new PackedSprite[9];
			for(int i = 0; i < 9; ++i)
				box.m_nineparts[i] = AddChild(panel, "Part" + i, Vector3.zero).AddComponent<PackedSprite>();
			texts.m_ResultColor = Color.yellow;

			// The cash lines in EndBoxTexts' order, each a title and a sum; EndBoxRankText raises
			// Total and Total_sum outside career.
			string[] asLines = { "Drift", "Jump", "Smoke", "Stick", "Dodge", "Truck", "Subtotal", "Target", "Total" };
			GameObject lines = AddChild(panel, "Texts", Vector3.zero);
			texts.m_SumTitleArray = new SpriteText[asLines.Length];
			texts.m_SumArray = new SpriteText[asLines.Length];
			for(int i = 0; i < asLines.Length; ++i)
			{
				texts.m_SumTitleArray[i] = AddChild(lines, asLines[i], Vector3.zero).AddComponent<SpriteText>();
				texts.m_SumArray[i] = AddChild(lines, asLines[i] + "_sum", Vector3.zero).AddComponent<SpriteText>();
			}
			texts.m_InfraTitle = AddChild(lines, "InfraTitle", Vector3.zero).AddComponent<SpriteText>();

			string[] asBoxes = { "Congrats", "Ranking", "Infraction", "CupGoals", "TotalMoney", "Next" };
			texts.m_goSinglePart = AddChild(panel, "SinglePart", Vector3.zero);
			texts.m_titleBoxArray = new Transform[asBoxes.Length];
			for(int i = 0; i < asBoxes.Length; ++i)
				texts.m_titleBoxArray[i] = AddChild(i == 3 ? texts.m_goSinglePart : panel, asBoxes[i], Vector3.zero).transform;
			texts.m_goCongratsBox = texts.m_titleBoxArray[0].gameObject;
			texts.m_goRankingBox = texts.m_titleBoxArray[1].gameObject;
			texts.m_goInfractionBox = texts.m_titleBoxArray[2].gameObject;
			texts.m_goTotalMoneyBox = texts.m_titleBoxArray[4].gameObject;

			texts.m_playerNameArray = new SpriteText[4];
			texts.m_playerTimeArray = new SpriteText[4];
			texts.m_underlinePlayerArray = new PackedSprite[4];
			GameObject ranking = texts.m_goRankingBox;
			for(int i = 0; i < 4; ++i)
			{
				texts.m_playerNameArray[i] = AddChild(ranking, "Name" + (i + 1), Vector3.zero).AddComponent<SpriteText>();
				texts.m_playerTimeArray[i] = AddChild(ranking, "Time" + (i + 1), Vector3.zero).AddComponent<SpriteText>();
				texts.m_underlinePlayerArray[i] = AddChild(ranking, "Underline" + (i + 1), Vector3.zero).AddComponent<PackedSprite>();
			}
			texts.m_Stars = new PackedSprite[3];
			for(int i = 0; i < 3; ++i)
				texts.m_Stars[i] = AddChild(texts.m_titleBoxArray[3].gameObject, "Star" + (i + 1), Vector3.zero).AddComponent<PackedSprite>();

			GameObject next = texts.m_titleBoxArray[5].gameObject;
			AddChild(next, "RestartButtonEndMenu", Vector3.zero).AddComponent<UIButton>();
			texts.EndMenuButton = AddChild(next, "EndMenuButton", Vector3.zero).AddComponent<UIButton>();
			texts.RewardsButton = AddChild(next, "RewardsButton", Vector3.zero).AddComponent<UIButton>();
			panel.SetActiveRecursively(false);

			hudScript.m_EndBoxRank = rank;
			hudScript.m_EndBoxTexts = texts;
			return hud;
		}
	}

	/// <summary>
	/// A shadow: a blank quad that the car's effects colour and place.
	/// </summary>
	public static GameObject CreateShadow(string sName)
	{
		using(EngineHost.PrefabScope())
		{
			GameObject shadow = new GameObject(sName);
			shadow.AddComponent<MeshRenderer>().sharedMaterial = CreateMaterial(sName);
			return shadow;
		}
	}

	/// <summary>
	/// An object with nothing to show here (skidmarks, explosion, splinters).
	/// </summary>
	public static GameObject CreateEmpty(string sName)
	{
		using(EngineHost.PrefabScope())
		{
			return new GameObject(sName);
		}
	}

	/// <summary>
	/// The sounds of one car: a blank clip for each CLIP and the default sound data.
	/// </summary>
	public static Clips CreateCarClips(int nCar)
	{
		using(EngineHost.PrefabScope())
		{
			Clips clips = new GameObject("CarClips" + nCar).AddComponent<Clips>();
			clips.clips = new AudioClip[Enum.GetValues(typeof(CLIP)).Length];
			for(int i = 0; i < clips.clips.Length; ++i)
				clips.clips[i] = new AudioClip();
			clips.data = new CarSoundData();
			return clips;
		}
	}

	public static Material CreateMaterial(string sName)
	{
		Material material = new Material(Shader.Find("Diffuse"));
		material.name = sName;
		return material;
	}

	static GameObject AddChild(GameObject parent, string sName, Vector3 localPosition)
	{
		GameObject child = BootLevels.AddChild(parent, sName);
		child.transform.localPosition = localPosition;
		return child;
	}

	static GameObject AddPart(GameObject parent, string sName, Vector3 localPosition)
	{
		GameObject part = AddChild(parent, sName, localPosition);
		part.AddComponent<MeshRenderer>().sharedMaterial = CreateMaterial(sName);
		return part;
	}
}
