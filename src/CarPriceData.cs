/// <summary>
/// What one car costs: the car, each sticker, and each upgrade level from 1 (UpgradePrices[upgrade][level-1]).
/// </summary>
[System.Serializable]
public class CarPriceData
{
	public int CarPrice;
	public int[] StickerPrices;
	public int[][] UpgradePrices;
}
