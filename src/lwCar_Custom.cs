using UnityEngine;
using System.Collections;

/// <summary>
/// A car's paint and sticker: the body renderers take the colour, the sticker renderer the sticker
/// texture. Menu cars show the choice saved for the selected car, and so does the player's race
/// car from its start; the AIs' and the ghosts' cars are set from outside.
/// </summary>
public class lwCar_Custom : MonoBehaviour
{
	public Renderer[]	BodyRenderers;
	public Renderer		StickerRenderer;

	public float		m_fBlinkPeriod = 0.1f;

	private bool		m_bBlinking = false;

	void Start()
	{
		if(GetComponent<lwCar_Gameplay>() != null)
		{
			UpdateCustom();
		}
	}

	/// <summary>
	/// Applies the colour and sticker saved for the selected car.
	/// </summary>
	public void UpdateCustom()
	{
		GameContext context = GameSingleton.Instance.context;
		SetColor(context.GetCurrentCarColor());
		SetSticker(context.GetCurrentCarSticker());
	}

	public void SetColor(Color color)
	{
		foreach(Renderer body in BodyRenderers)
		{
			body.material.color = color;
		}
	}

	/// <summary>
	/// Shows the sticker's texture, or no sticker for null.
	/// </summary>
	public void SetSticker(StickerSet sticker)
	{
		if(StickerRenderer != null)
		{
			StickerRenderer.enabled = sticker != null;
			if(sticker != null)
				StickerRenderer.material.mainTexture = sticker.texture;
		}
	}

	/// <summary>
	/// Blinks the car's shown renderers until StopRespawnBlink, then leaves them shown.
	/// </summary>
	public IEnumerator RespawnBlink()
	{
		Renderer[] renderers = System.Array.FindAll(GetComponentsInChildren<Renderer>(), r => r.enabled);
		m_bBlinking = true;
		bool bShown = true;
		while(m_bBlinking)
		{
			bShown = !bShown;
			foreach(Renderer r in renderers)
				r.enabled = bShown;
			yield return new WaitForSeconds(m_fBlinkPeriod);
		}
		foreach(Renderer r in renderers)
			r.enabled = true;
	}

	public void StopRespawnBlink()
	{
		m_bBlinking = false;
	}
}
