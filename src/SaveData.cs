/// <summary>
/// The whole saved game, written and read by SaveLoad.
/// </summary>
[System.Serializable]
public class SaveData
{
	public PlayerData playerData;
	public CarData[] carsData;
	public CareerData careerData;
	public FreeRunData freeRun;
	public OptionData optionData;
	public SuccessData successData;
}
