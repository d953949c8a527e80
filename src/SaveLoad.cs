using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Reads and writes the saved game in the persistent data folder. The save structs are ISerializable
/// with fixed keys, written with the binary formatter.
/// </summary>
public static class SaveLoad
{
	public const string FILE_NAME = "SaveData.bin";
	public const int STARTING_CASH = 1000;

	static string GetPath()
	{
		return Path.Combine(Application.persistentDataPath, FILE_NAME);
	}

	/// <summary>
	/// The saved game, or a new one when there is none.
	/// </summary>
	public static SaveData Load()
	{
		string sPath = GetPath();
		if(File.Exists(sPath))
		{
			using(FileStream stream = File.OpenRead(sPath))
			{
				return (SaveData)new BinaryFormatter().Deserialize(stream);
			}
		}
		return CreateDefault();
	}

	public static void Save(SaveData data)
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		using(FileStream stream = File.Create(GetPath()))
		{
			new BinaryFormatter().Serialize(stream, data);
		}
	}

	/// <summary>
	/// A new game: the first car unlocked, every cup and free-run track empty, default options.
	/// </summary>
	static SaveData CreateDefault()
	{
		AssetHolder assetHolder = AssetHolder.get();
		SaveData data = new SaveData();
		data.playerData = new PlayerData(STARTING_CASH, 0);
		data.carsData = new CarData[GameContext.CAR_COUNT];
		for(int i = 0; i < data.carsData.Length; ++i)
			data.carsData[i] = new CarData(i == 0);
		data.careerData = new CareerData(assetHolder.GetCupCount());
		data.freeRun = new FreeRunData(assetHolder.GetTrackCount());
		data.optionData = new OptionData(1.0f, 0.8f, false);
		data.successData = SuccessData.CreateDefault();
		return data;
	}
}
