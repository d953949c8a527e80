using UnityEngine;

/// <summary>
/// What the game's prefab files hold, built in code in their plainest form: only the objects,
/// components and values that the scripts look up. Built as assets: they live outside the levels.
/// </summary>
public static class GamePrefabs
{
	/// <summary>
	/// The car shown in the menu.
	/// </summary>
	public static GameObject CreateMenuCar(int nCar)
	{
		using(EngineHost.PrefabScope())
		{
			GameObject car = new GameObject("MenuCar" + nCar);
			MeshRenderer body = car.AddComponent<MeshRenderer>();
			body.sharedMaterial = new Material(Shader.Find("Diffuse"));
			car.AddComponent<lwCar_Custom>().BodyRenderers = new Renderer[] { body };
			car.AddComponent<lwCar_Upgrades>();
			return car;
		}
	}

	/// <summary>
	/// The car the player drives.
	/// </summary>
	public static GameObject CreatePlayableCar(int nCar)
	{
		using(EngineHost.PrefabScope())
		{
			GameObject car = new GameObject("Car" + nCar);
			car.AddComponent<lwCar_Gameplay>();
			return car;
		}
	}
}
