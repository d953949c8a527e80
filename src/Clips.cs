using UnityEngine;

/// <summary>
/// The sound set of one car, held in AssetHolder.CarClipsArray_Prefab: clips indexed by CLIP
/// and the engine sound tuning.
/// </summary>
public class Clips : MonoBehaviour
{
	public AudioClip[] clips;
	public CarSoundData data;
}
