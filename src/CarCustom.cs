using UnityEngine;

/// <summary>
/// Prices and paint colours of every car, indexed by car (AssetHolder.Car_Custom).
/// </summary>
[System.Serializable]
public class CarCustom
{
	public CarPriceData[] carPrices;
	public CarColors[] carColors;
}
