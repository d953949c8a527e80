using UnityEngine;

/// <summary>
/// What the game's prefab files hold, built in code in their plainest form: only the objects,
/// components and values that the scripts look up. Built as assets: they live outside the levels.
/// </summary>
public static class GamePrefabs
{
	// Boost speeds of the cars, slowest first: the garage's turbo gauge runs from car 0 to car 4.
	static readonly float[] s_maxBoostSpeeds = { 72.0f, 76.0f, 80.0f, 84.0f, 88.0f };
	static readonly float[] s_turboExtraSpeeds = { 16.0f, 18.0f, 20.0f, 22.0f, 24.0f };

	/// <summary>
	/// The car shown in the menu: the body that takes the paint, the sticker, and the parts that
	/// the upgrades show or hide (bull bars, turbo, spoiler, normal and upgraded wheels).
	/// </summary>
	public static GameObject CreateMenuCar(int nCar)
	{
		using(EngineHost.PrefabScope())
		{
			GameObject car = new GameObject("MenuCar" + nCar);
			MeshRenderer body = car.AddComponent<MeshRenderer>();
			body.sharedMaterial = new Material(Shader.Find("Diffuse"));
			lwCar_Custom custom = car.AddComponent<lwCar_Custom>();
			custom.BodyRenderers = new Renderer[] { body };
			custom.StickerRenderer = AddPart(car, "Sticker").renderer;

			lwCar_Upgrades upgrades = car.AddComponent<lwCar_Upgrades>();
			upgrades.Bull_bars = AddPart(car, "Bull_bars");
			upgrades.Turbo = AddPart(car, "Turbo");
			upgrades.Spoiler = AddPart(car, "Spoiler");
			upgrades.Wheel_FL_N = AddPart(car, "Wheel_FL_N");
			upgrades.Wheel_FR_N = AddPart(car, "Wheel_FR_N");
			upgrades.Wheel_RL_N = AddPart(car, "Wheel_RL_N");
			upgrades.Wheel_RR_N = AddPart(car, "Wheel_RR_N");
			upgrades.Wheel_FL_U = AddPart(car, "Wheel_FL_U");
			upgrades.Wheel_FR_U = AddPart(car, "Wheel_FR_U");
			upgrades.Wheel_RL_U = AddPart(car, "Wheel_RL_U");
			upgrades.Wheel_RR_U = AddPart(car, "Wheel_RR_U");
			RacePrefabs.AddWheelPivots(car);
			return car;
		}
	}

	static GameObject AddPart(GameObject car, string sName)
	{
		GameObject part = BootLevels.AddChild(car, sName);
		part.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		return part;
	}

	/// <summary>
	/// The car the player drives.
	/// </summary>
	public static GameObject CreatePlayableCar(int nCar)
	{
		using(EngineHost.PrefabScope())
		{
			GameObject car = RacePrefabs.CreatePlayableCar(nCar);
			lwCar_Gameplay gameplay = car.GetComponent<lwCar_Gameplay>();
			gameplay.MaxBoostSpeed = s_maxBoostSpeeds[nCar];
			gameplay.TurboExtraSpeed = s_turboExtraSpeeds[nCar];
			return car;
		}
	}
}
