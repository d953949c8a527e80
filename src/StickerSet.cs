using UnityEngine;

/// <summary>
/// The sticker texture of one car.
/// </summary>
[System.Serializable]
public class StickerSet
{
	public Texture2D texture;
}
