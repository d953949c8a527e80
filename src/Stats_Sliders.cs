/*
 * Eases three stat sliders toward values for the selected car. Start waits for save data, then
 * caches each playable car's gameplay component and the upgrade component of RootMenu's matching
 * menu car. Update moves each slider a fraction of 4 * deltaTime toward its target every frame.
 */
using UnityEngine;
using System.Collections;

public class Stats_Sliders : MonoBehaviour
{
	public UISlider m_HandlingSlider;
	public UISlider m_AccelerationSlider;
	public UISlider m_TurboSlider;
	public RootMenu m_RootMenu;

	private GameContext gameContext;
	private GameObject[] cars;
	private lwCar_Gameplay[] carsGp;
	private lwCar_Upgrades[] carUpgr;

	private int carCount;
	private float MinTurbo;
	private float MaxTurbo;
	private bool m_bIsInitialized = false;


	private float BarSpeed = 4f;

	// Use this for initialization
	IEnumerator Start ()
	{
		gameContext = GameSingleton.Instance.context;
		
		while( ! gameContext.IsSaveDataLoaded() )
		{
			yield return new WaitForEndOfFrame();
		}

		AssetHolder ah = AssetHolder.get();
		carCount = ah.GetCarCount();
	
		cars = new GameObject[carCount];
		carsGp = new lwCar_Gameplay[carCount];
		carUpgr = new lwCar_Upgrades[carCount];
		for(int i = 0; i < carCount; i++)
		{
			cars[i] = ah.GetPlayable_Car(i);
			carsGp[i] = cars[i].GetComponent<lwCar_Gameplay>();
			carUpgr[i] = m_RootMenu.m_PlayerCars[i].GetComponent<lwCar_Upgrades>();
		}

		// The turbo scale runs from car 0's boost minus 10 to car 4's full boost, so at least five
		// cars are needed.
		MinTurbo = carsGp[0].MaxBoostSpeed - 10f;
		MaxTurbo = carsGp[4].MaxBoostSpeed + carsGp[4].TurboExtraSpeed;
		m_bIsInitialized = true;
	}

	void Update ()
	{
		if(m_bIsInitialized)
		{
			int currentCar = gameContext.selectedCar;
			
			UpgradeConfig uc = carUpgr[currentCar].ComputeUpgradesModifier();

			float accelRange = GameSingleton.Instance.config.Upgrade_AccelerationRange[currentCar];
			// With 5 cars and no upgrade, car 0 targets 2/6, about 0.33; upgrades subtract up to
			// one sixth scaled by the car's acceleration range.
			float ValueAcc = ((float)(currentCar + 2) / (carCount + 1)) - (uc.Acceleration/accelRange * (1f / (carCount + 1)));
			m_AccelerationSlider.Value = Mathf.Lerp(m_AccelerationSlider.Value, ValueAcc, BarSpeed * Time.deltaTime);

			// With 5 cars, car 0 targets 1.0 before upgrades and car 4 targets 0.2.
			float ValueHnd = (float)(carCount - currentCar) / carCount + (uc.Handling / carCount);
			m_HandlingSlider.Value = Mathf.Lerp(m_HandlingSlider.Value, ValueHnd, BarSpeed * Time.deltaTime);

			// The upgrade turbo factor scales only the extra speed, and the result maps onto the
			// fixed turbo range.
			float trbSpeed = carsGp[currentCar].MaxBoostSpeed + carsGp[currentCar].TurboExtraSpeed * uc.Turbo;
			float ValueTrb = Mathf.InverseLerp(MinTurbo, MaxTurbo, trbSpeed);
			m_TurboSlider.Value = Mathf.Lerp(m_TurboSlider.Value, ValueTrb, BarSpeed * Time.deltaTime);
		}
	}
}
