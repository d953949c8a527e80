using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// What the build holds besides the scripts: the level list (level 0 first) and the asset table
/// that Resources.Load reads. The engine gets it at start; each level is built by its own class.
/// </summary>
public class GameBuild : IGameBuild
{
	AssetHolder m_assetHolder;
	GameConfig m_gameConfig;
	GameObject m_hud;
	GameObject m_network;

	public string[] Levels
	{
		get { return new string[] { "Intro", "Logos", "VideoPCTrailer", "Loading", "menu", "Race", "MemoryTracker" }; }
	}

	public void BuildLevel(string sLevelName)
	{
		switch(sLevelName)
		{
		case "Intro": BootLevels.BuildIntro(); break;
		case "Logos": BootLevels.BuildLogos(); break;
		case "VideoPCTrailer": BootLevels.BuildTrailer(); break;
		case "Loading": BootLevels.BuildLoading(); break;
		case "menu": MenuLevel.Build(); break;
		case "Race": RaceLevel.Build(); break;
		case "MemoryTracker": BootLevels.BuildMemoryTracker(); break;
		}
	}

	public Object LoadAsset(string sPath, Type type)
	{
		switch(sPath)
		{
		case "AssetHolder":
			if(m_assetHolder == null)
				m_assetHolder = GameData.CreateAssetHolder();
			return m_assetHolder;
		case "GameConfig":
			if(m_gameConfig == null)
				m_gameConfig = GameData.CreateGameConfig();
			return m_gameConfig;
		case "GUI_Ingame/HUDAnuman":
			if(m_hud == null)
				m_hud = RacePrefabs.CreateHud();
			return m_hud;
		case "Network/UDPNetwork":
			if(m_network == null)
				m_network = NetworkPrefabs.CreateUDPNetwork();
			return m_network;
		}
		return null;
	}
}
