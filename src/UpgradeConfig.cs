/// <summary>
/// What one level of an upgrade adds to a car, and the stars needed to unlock it, per car.
/// </summary>
[System.Serializable]
public class UpgradeConfig
{
	public float Acceleration;
	public float Handling;
	public float Turbo;
	public int[] StarToUnlockPerCar;
}
