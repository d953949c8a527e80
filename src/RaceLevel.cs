using UnityEngine;

/// <summary>
/// What the scene file of the "Race" level holds, in its plainest form: the object carrying the
/// GameState, which builds the race from the assets (track, camera, HUD, cars, traffic). The
/// layer collision matrix of the project is set here, as the race is the only level with physics.
/// </summary>
public static class RaceLevel
{
	public static void Build()
	{
		// While the player's car blinks after a respawn, its fairing is on "FairingOnlyWalls": it
		// meets the walls, not the other cars.
		int nFairingOnlyWalls = LayerMask.NameToLayer("FairingOnlyWalls");
		Physics.IgnoreLayerCollision(nFairingOnlyWalls, LayerMask.NameToLayer("AI"));
		Physics.IgnoreLayerCollision(nFairingOnlyWalls, LayerMask.NameToLayer("Traffic"));
		Physics.IgnoreLayerCollision(nFairingOnlyWalls, LayerMask.NameToLayer("CollidingTraffic"));

		new GameObject("GameState").AddComponent<GameState>();
	}
}
