using System.Collections;
using UnityEngine;

/// <summary>
/// The game's assets, loaded once with Resources.Load("AssetHolder"): cars, tracks, cups, prefabs,
/// materials and sounds.
/// </summary>
public class AssetHolder : ScriptableObject
{
	// Cars
	public GameObject[] MenuCars;
	public GameObject[] PlayableCars;
	public CarCustom Car_Custom;
	public StickerSet[] StickerSets;	// STICKER_COUNT per car, car by car
	public Clips[] CarClipsArray_Prefab;

	// Races
	public GameObject[] TrackConfigs;	// indexed by TrackID
	public RaceConfig[] FreeRunConfigs;	// indexed by track
	public CupConfig[] CupConfigs;

	// Race prefabs
	public GameObject AI_Prefab;
	public GameObject Camera_Prefab;
	public GameObject FinishLine_Prefab;
	public GameObject SkidmarksPrefab;
	public GameObject HardShadow_Prefab;
	public GameObject ProjShadow_Prefab;
	public GameObject SoftShadow_Prefab;
	public GameObject ExplosionPrefab;
	public GameObject SplinterPrefab;
	public GameObject PoliceBlock_Prefab;
	public GameObject BonusTruck_Prefab;

	// Road materials
	public Material DefaultRoad_Material;
	public Material DefaultTunnel_Material;
	public Material ConcreteBorder_Material;
	public Material SlideWall_Material;
	public Material InvisibleWall_Material;

	// Sounds
	public AudioClip[] SFXClips;	// indexed by SFX
	public AudioClip Amb_Beach;
	public AudioClip Amb_City;
	public AudioClip Amb_Country;
	public AudioClip Amb_Desert;
	public AudioClip Amb_Mountain;

	public static AssetHolder get()
	{
		return GameSingleton.Instance.assetHolder;
	}

	public int GetCarCount()
	{
		return MenuCars.Length;
	}

	public GameObject GetMenu_Car(int nCar)
	{
		return MenuCars[nCar];
	}

	public GameObject GetPlayable_Car(int nCar)
	{
		return PlayableCars[nCar];
	}

	/// <summary>
	/// The sticker nSticker of car nCar; null for -1 (no sticker).
	/// </summary>
	public StickerSet GetStickerSet(int nCar, int nSticker)
	{
		if(nSticker < 0)
			return null;
		return StickerSets[nCar * GameContext.STICKER_COUNT + nSticker];
	}

	public GameObject GetTrackConfig(TrackID track)
	{
		return TrackConfigs[(int)track];
	}

	public int GetTrackCount()
	{
		return FreeRunConfigs.Length;
	}

	public RaceConfig GetFreeRunConfig(int nTrack)
	{
		return FreeRunConfigs[nTrack];
	}

	public int GetCupCount()
	{
		return CupConfigs.Length;
	}

	public CupConfig GetCupConfig(int nCup)
	{
		return CupConfigs[nCup];
	}

	public AudioClip GetSFX(int nSFX)
	{
		return SFXClips[nSFX];
	}

	/// <summary>
	/// Frees what the last level loaded before the next one comes in. The assets here are built in
	/// code and held by this object, so there is nothing to free: it only waits a frame.
	/// </summary>
	public IEnumerator ReleaseLoadedResourcesAsync()
	{
		yield return null;
	}
}
