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
			car.AddComponent<MeshRenderer>();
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
			return new GameObject("Car" + nCar);
		}
	}
}
