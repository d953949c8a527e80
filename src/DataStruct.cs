/*
 * Holds the saved game state as plain structs: per-car unlocks and customisation, player cash,
 * current car and language, free-run best times and ranks, career cup progress and audio options.
 * Each struct implements ISerializable. A formatter writes it through GetObjectData and rebuilds
 * it through the (SerializationInfo, StreamingContext) constructor, so the string keys in the two
 * must match exactly. The other constructors build a fresh default state. CareerData's default
 * constructor reads cup configuration from AssetHolder, so the holder must be ready before a new
 * career is created.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Xml.Serialization;


// Stat about game state
[System.Serializable]
public struct CarData : ISerializable
{
	[XmlAttribute]
    public bool 		isCarUnlockable;
    
    [XmlAttribute]
    public bool 		isCarUnlocked;
    
    /// <summary>
    /// A flat table of 16 slots in four groups of four, read as index i * 4 + j. For example, the
    /// first slot of group 2 is index 8.
    /// </summary>
    [XmlAttribute]
    public int[]    	UpgradeUnlocked;
    
    /// <summary>
    /// One entry per group, matching the four groups of UpgradeUnlocked; the default constructor
    /// sets each to 0.
    /// </summary>
    [XmlAttribute]
    public int[]    	UpgradeEquiped;
    
    [XmlAttribute]
    public bool[]   	StickerUnlocked;
    
    [XmlAttribute]
    public int			colorId;

    [XmlAttribute]
    public int			stickerId;

#region ISerialisation
    // constructor for SerialInfo reading
	public CarData(SerializationInfo info, StreamingContext ctxt)
	{
		// This is the deserialization constructor. GetValue throws when a key is absent, so data
		// saved without any one of these keys cannot be read back.
		isCarUnlockable = (bool)info.GetValue("isCarUnlockable", typeof(bool));
        isCarUnlocked = (bool)info.GetValue("isCarUnlocked", typeof(bool));
        UpgradeUnlocked = (int[])info.GetValue("UpgradeUnlocked", typeof(int[]));
        UpgradeEquiped = (int[])info.GetValue("UpgradeEquiped", typeof(int[]));
        StickerUnlocked = (bool[])info.GetValue("StickerUnlocked", typeof(bool[]));
		// The colour is stored under "paintColor", not under the field's name. GetObjectData
		// writes the same key, so both must change together or saved colours stop loading.
		colorId = (int)info.GetValue("paintColor", typeof(int));
		stickerId = (int)info.GetValue("stickerId", typeof(int));
	}

    // Reset state with basic datas
    public CarData(bool isUnlocked)
    {
        // A single argument sets both flags, so a default car is either unlockable and unlocked or
        // neither.
        isCarUnlockable = isUnlocked;
		isCarUnlocked 	= isUnlocked;
        UpgradeUnlocked = new int[4*4];
        UpgradeEquiped 	= new int[4];
        StickerUnlocked 	= new bool[GameContext.STICKER_COUNT];
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                // Only the first slot of each group becomes 1. The other twelve keep the 0 that
                // new int[] already holds.
                if (j == 0)
                    UpgradeUnlocked[i * 4 + j] = 1;
            }
            UpgradeEquiped[i] = 0;
        }
        for (int i = 0; i < GameContext.STICKER_COUNT; i++)
        {
            StickerUnlocked[i] = false;
        }
        colorId = 0;
        // The sticker starts at -1 while the colour starts at 0.
        stickerId = -1;
    }

    // serial out fct pour d'autres extern
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Keys and types here mirror the reading constructor one for one.
        info.AddValue("isCarUnlockable", isCarUnlockable, typeof(bool));
        info.AddValue("isCarUnlocked", isCarUnlocked, typeof(bool));
        info.AddValue("UpgradeUnlocked", UpgradeUnlocked, typeof(int[]));
        info.AddValue("UpgradeEquiped", UpgradeEquiped, typeof(int[]));
        info.AddValue("StickerUnlocked", StickerUnlocked, typeof(bool[]));
        info.AddValue("paintColor", colorId, typeof(int));
        info.AddValue("stickerId", stickerId, typeof(int));
    }
#endregion

    public void DebugPrint()
    {
    }
}


// Stat about Player personnal datas
[System.Serializable]
public struct PlayerData : ISerializable
{
	[XmlAttribute]
    public int Cash;
    [XmlAttribute]
    public int CurrentCar;
    [XmlAttribute]
    public int LangId;

#region ISerialisation
    // constructor for SerialInfo reading
	public PlayerData(SerializationInfo info, StreamingContext ctxt)
	{
        // These keys are lower-case ("cash", "currentCar", "langId") unlike the field names, and
        // GetObjectData must use the same spelling.
        Cash = (int)info.GetValue("cash", typeof(int));
        CurrentCar = (int)info.GetValue("currentCar", typeof(int));
        LangId = (int)info.GetValue("langId", typeof(int));
	}

    // Reset state with basic datas
    public PlayerData(int nStartingCash, int nStartingCar)
    {
        Cash = nStartingCash;
        CurrentCar = nStartingCar;
        // A new player starts at language index 0, whatever the language manager has saved.
        LangId = 0;
    }

    // serial out fct pour d'autres extern
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("cash", Cash);
        info.AddValue("currentCar", CurrentCar);
        info.AddValue("langId", LangId);
    }
#endregion

    public void DebugPrint()
    {
        Debug.Log("### PlayerData");
        Debug.Log("### Cash "+ Cash);
        Debug.Log("### CurrentCar " + CurrentCar);
        Debug.Log("### LangId " + LangId);
    }
}


// Contains all time and rank of FreeRun
[System.Serializable]
public struct FreeRunData : ISerializable
{
	/// <summary>
	/// These are parallel arrays: entry i of each belongs to the same race.
	/// </summary>
	public TimeEntry[] FreeRunBestTime;
	public RankEntry[] FreeRunBestRank;

    #region ISerialisation
    public FreeRunData(SerializationInfo info, StreamingContext ctxt)
    {
        FreeRunBestTime = (TimeEntry[])info.GetValue("TimeArray", typeof(TimeEntry[]));
        FreeRunBestRank = (RankEntry[])info.GetValue("RankArray", typeof(RankEntry[]));
    }

    /// <summary>
    /// Both arrays get nRaceCount default entries (fTime 0, nRank 0), so they start at equal
    /// length, which DebugPrint relies on.
    /// </summary>
    public FreeRunData(int nRaceCount)
    {
        FreeRunBestTime = new TimeEntry[nRaceCount];
        FreeRunBestRank = new RankEntry[nRaceCount];
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("TimeArray", FreeRunBestTime);
        info.AddValue("RankArray", FreeRunBestRank);
    }
#endregion
    
    public void DebugPrint()
    {
        Debug.Log("### RaceRecord Time Array");
        // The loop bound is the time array's length, and the rank array is indexed with the same
        // i, so it must be at least as long. On a default struct both arrays are null and this
        // throws.
        for(int i = 0; i < FreeRunBestTime.Length ; ++i)
        {
			FreeRunBestTime[i].DebugPrint();
			FreeRunBestRank[i].DebugPrint();
        }
    }
}

[System.Serializable]
public struct TimeEntry : ISerializable
{
    [XmlAttribute]
    public float fTime;
    
    #region ISerialisation
    public TimeEntry (SerializationInfo info, StreamingContext ctxt)
	{
        fTime = (float)info.GetValue("fTime", typeof(float));
	}
    
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("fTime", fTime);
    }
	#endregion
	
	public void DebugPrint()
    {
        Debug.Log(" ## Time : " + fTime);
    }
}

[System.Serializable]
public struct RankEntry : ISerializable
{
    [XmlAttribute]
    public int nRank;
    
    #region ISerialisation
    public RankEntry (SerializationInfo info, StreamingContext ctxt)
	{
        nRank = (int)info.GetValue("nRank", typeof(int));
	}
    
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("nRank", nRank);
    }
	#endregion
	
	public void DebugPrint()
    {
        Debug.Log(" ## Rank : " + nRank);
    }
}

// Contains all Rank and number of stars of Career Cup in game store in game context
[System.Serializable]
public struct CareerData : ISerializable
{
    public bool[]   CareerCupUnlock; // max array size set in GameContext
    public bool[][] CareerCupRaceUnlock; // race unlocked in each cup
    public int[][]  CareerStarCupCount; // stars max count = nb races * nb stars; size array set in GameContext.cs

    #region ISerialisation
    // constructor for SerialInfo reading
	public CareerData(SerializationInfo info, StreamingContext ctxt)
	{
        // Jagged arrays come back with the shape that was saved. They are not resized to the
        // current cup configuration.
        CareerCupUnlock = (bool[])info.GetValue("CareerCupUnlock", typeof(bool[]));
        CareerCupRaceUnlock = (bool[][])info.GetValue("CareerCupRaceUnlock", typeof(bool[][]));
        CareerStarCupCount = (int[][])info.GetValue("CareerStarCupCount", typeof(int[][]));
	}

    // create base
    public CareerData(int nCareerCupCount)
    {
        // AssetHolder must hold a cup config for every index below nCareerCupCount.
        AssetHolder assetHolder = AssetHolder.get();
        CareerCupUnlock = new bool[nCareerCupCount];
        CareerStarCupCount = new int[nCareerCupCount][]; // nb races in cup
        CareerCupRaceUnlock = new bool[nCareerCupCount][]; // nb races in cup
        for(int i = 0; i < nCareerCupCount; i++)
        {
            // A cup is unlocked from the start only when its unlock price is 0.
            bool bUnlocked = assetHolder.GetCupConfig(i).m_nPriceToUnlock == 0;
            CareerCupUnlock[i] = bUnlocked;
			// Each cup's inner arrays are sized by its race count. For example, a free cup with 3
			// races gives CareerCupUnlock[i] = true, stars {0,0,0} and race unlocks
			// {true,false,false}.
			int nCareerRaceCount = assetHolder.GetCupConfig(i).m_Races.Length;
            CareerStarCupCount[i] = new int[nCareerRaceCount];
            CareerCupRaceUnlock[i] = new bool[nCareerRaceCount];
            for(int j = 0; j < nCareerRaceCount; j++)
            {
                CareerStarCupCount[i][j] = 0;
                CareerCupRaceUnlock[i][j] = false;
            }
            // The first race of every cup is unlocked even when the cup itself is locked. A cup
            // with no races throws IndexOutOfRangeException here.
            CareerCupRaceUnlock[i][0] = true;
        }
    }

    // serial out fct pour d'autres extern
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("CareerCupUnlock", CareerCupUnlock);
        info.AddValue("CareerCupRaceUnlock", CareerCupRaceUnlock);
        info.AddValue("CareerStarCupCount", CareerStarCupCount);
    }
	#endregion
	
    public void DebugPrint()
    {
        Debug.Log("### CareerCup Unlock Array");
        for(int i = 0 ; i < CareerCupUnlock.Length ; ++i)
        {
            Debug.Log("### "+ i +" "+ CareerCupUnlock[i]);
            // The star array's length bounds both inner arrays, which relies on the two having the
            // shape the constructor gives them.
            for(int j = 0 ; j < CareerStarCupCount[i].Length ; ++j)
            {
                Debug.Log("### race"+i+" "+ (CareerCupRaceUnlock[i][j] ? "unlocked" : "locked") +" " + CareerStarCupCount[i][j]+ " stars");
            }
        }
    }
}

// Contains options value
[System.Serializable]
public struct OptionData : ISerializable
{
	[XmlAttribute]
    public float fBgmVolume;
    [XmlAttribute]
    public float fSfxVolume;
    [XmlAttribute]
    public bool bIsMicromachine;
    #region ISerialisation
    // constructor for SerialInfo reading
	public OptionData(SerializationInfo info, StreamingContext ctxt)
	{
        fBgmVolume = (float)info.GetValue("fBgmVolume", typeof(float));
        fSfxVolume = (float)info.GetValue("fSfxVolume", typeof(float));
        bIsMicromachine = (bool)info.GetValue("bIsMicromachine", typeof(bool));
	}

    // Reset state with basic datas
    public OptionData(float bgmValue, float sfxValue, bool bIsMicromachine)
    {
        fBgmVolume = bgmValue;
        fSfxVolume = sfxValue;
        // The parameter has the same name as the field, so without this. the value would be
        // assigned to the parameter itself.
        this.bIsMicromachine = bIsMicromachine;
    }

    // serial out fct pour d'autres extern
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("fBgmVolume", fBgmVolume);
        info.AddValue("fSfxVolume", fSfxVolume);
        info.AddValue("bIsMicromachine", bIsMicromachine);
    }
	#endregion

    public void DebugPrint()
    {
        Debug.Log("### fBgmVolume : " + fBgmVolume + " ## fSfxVolume : "  + fSfxVolume);
        Debug.Log("### bIsMicromachine : " + bIsMicromachine);
    }

    /// <summary>
    /// Only the two volumes are reset, to 1.0 and 0.8; bIsMicromachine keeps its current value.
    /// </summary>
    public void Reset()
    {
        fBgmVolume = 1.0f;
        fSfxVolume = 0.8f;
    }
}
