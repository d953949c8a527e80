/*
 * Shows or hides a car's optional parts (bull bars, rims, spoiler, turbo) from a per-slot
 * equipment array, and sums per-level config values into acceleration, handling and turbo
 * modifiers. Each part is shown or hidden only through its renderer.enabled flag, and the
 * IsXEquiped properties read that same flag back, so they report the last UpdateUpgrades or
 * HideAll call. Start applies the current car's equipment and computes the modifier once. It skips
 * both steps only when the race is multiplayer, no lwCar_FX component is present and a game state
 * exists.
 */
using UnityEngine;

[AddComponentMenu ("Crazy Cars/Car/Upgrades")]
public class lwCar_Upgrades : MonoBehaviour
{
	/// <summary>
	/// Standard wheels, shown whenever the rims slot of the equipment array is zero.
	/// </summary>
	public GameObject 	Wheel_FL_N;
	public GameObject 	Wheel_FR_N;
	public GameObject 	Wheel_RL_N;
	public GameObject 	Wheel_RR_N; 

	/// <summary>
	/// Upgraded rims, shown in place of the standard wheels when the rims slot is above zero.
	/// </summary>
	public GameObject 	Wheel_FL_U;
	public GameObject 	Wheel_FR_U;
	public GameObject 	Wheel_RL_U;
	public GameObject 	Wheel_RR_U;

	public GameObject 	Bull_bars; 		
	public GameObject 	Turbo;		
	public GameObject 	Spoiler;

    public bool IsTurboEquiped {
        get {
            return Turbo.renderer.enabled;
        }
    }
    public bool IsSpoilerEquiped {
        get {
            return Spoiler.renderer.enabled;
        }
    }
    public bool IsBullbarsEquiped {
        get {
            return Bull_bars.renderer.enabled;
        }
    }

    /// <summary>
    /// Only the front-left upgraded wheel is checked; UpdateUpgrades sets all four upgraded wheels
    /// to the same value.
    /// </summary>
    public bool IsRimsEquiped {
        get {
            return Wheel_FL_U.renderer.enabled;
        }
    }

	// global config modifiers currently used for current equiped upgrades 
	public UpgradeConfig UpgradesModifier;

	// Use this for initialization
	void Start () 
	{		
		// Runs when any one of the three holds: the race is not multiplayer, the object has an
		// lwCar_FX component, or no game state exists.
		if( GameSingleton.Instance.context.raceMode != RaceMode.Multi || GetComponent<lwCar_FX>() != null || GameSingleton.Instance.gameState == null )
		{
			UpdateUpgrades();
			UpgradesModifier = ComputeUpgradesModifier();
		}
	}
	
	/// <summary>
	/// Disables every assigned part, including both wheel sets, so afterwards the car shows no
	/// wheels at all; unassigned slots are skipped.
	/// </summary>
	public void  HideAll () 
	{
        if( Bull_bars != null ) {
            Bull_bars.renderer.enabled = false;
        }


        if( Wheel_FL_N != null ) {
            Wheel_FL_N.renderer.enabled = false;
        }
        if( Wheel_FR_N != null ) {
            Wheel_FR_N.renderer.enabled = false;
        }
        if( Wheel_RL_N != null ) {
            Wheel_RL_N.renderer.enabled = false;
        }
        if( Wheel_RR_N != null ) {
            Wheel_RR_N.renderer.enabled = false;
        }

        if( Wheel_FL_U != null ) {
            Wheel_FL_U.renderer.enabled = false;
        }
        if( Wheel_FR_U != null ) {
            Wheel_FR_U.renderer.enabled = false;
        }
        if( Wheel_RL_U != null ) {
            Wheel_RL_U.renderer.enabled = false;
        }
        if( Wheel_RR_U != null ) {
            Wheel_RR_U.renderer.enabled = false;
        }

        if( Spoiler != null ) {
            Spoiler.renderer.enabled = false;
        }

        if( Turbo != null ) {
            Turbo.renderer.enabled = false;
        }
				
	}
	
	public void UpdateUpgrades()
	{
		UpdateUpgrades( GameSingleton.Instance.context.GetCurrentCarUpdateEquipment() );
	}
	
	/// <summary>
	/// Slot order is 0 bull bars, 1 rims, 2 spoiler, 3 turbo; any value above zero counts as
	/// equipped, and the array needs at least four entries.
	/// </summary>
	public void UpdateUpgrades (int[] equipment)
	{
		bool isEquipped = (equipment[0]>0);

        if( Bull_bars != null ) {
            Bull_bars.renderer.enabled = isEquipped;
        }


		// The two wheel sets always take opposite values, so after this call exactly one set is
		// visible (where all wheels are assigned).
		isEquipped = (equipment[1]>0);
        if( Wheel_FL_N != null ) {
            Wheel_FL_N.renderer.enabled = !isEquipped;
        }
        if( Wheel_FR_N != null ) {
            Wheel_FR_N.renderer.enabled = !isEquipped;
        }
        if( Wheel_RL_N != null ) {
            Wheel_RL_N.renderer.enabled = !isEquipped;
        }
        if( Wheel_RR_N != null ) {
            Wheel_RR_N.renderer.enabled = !isEquipped;
        }

        if( Wheel_FL_U != null ) {
            Wheel_FL_U.renderer.enabled = isEquipped;
        }
        if( Wheel_FR_U != null ) {
            Wheel_FR_U.renderer.enabled = isEquipped;
        }
        if( Wheel_RL_U != null ) {
            Wheel_RL_U.renderer.enabled = isEquipped;
        }
        if( Wheel_RR_U != null ) {
            Wheel_RR_U.renderer.enabled = isEquipped;
        }


		isEquipped = (equipment[2]>0);
        if( Spoiler != null ) {
            Spoiler.renderer.enabled = isEquipped;
        }

		isEquipped = (equipment[3]>0);
        if( Turbo != null ) {
            Turbo.renderer.enabled = isEquipped;
        }

	}	
	

	
	/// <summary>
	/// Reads the equipment from the context again rather than from the renderers, and uses each
	/// slot value as an index into that slot's upgrade table, so every value must be within its
	/// table's length.
	/// </summary>
	public UpgradeConfig ComputeUpgradesModifier()
	{
		UpgradeConfig newUpgradesConfig 	= new UpgradeConfig();
		GameSingleton gameInstance			= GameSingleton.Instance;
		int carIndex						= gameInstance.context.selectedCar;
		int [] equippment 					= GameSingleton.Instance.context.GetCurrentCarUpdateEquipment();
		
		// base acceleration value depends on current selectd car
		float baseValue = gameInstance.config.Upgrade_AccelerationRange[carIndex];

		// update range modifier
		float accelerationModifier =0; // default is no effect
		// Each upgrade level adds its own acceleration fraction; the four slots are simply summed
		// before clamping.
		accelerationModifier += gameInstance.config.Upgrade_0_BullBarUpgrades[equippment[0]].Acceleration;
		accelerationModifier += gameInstance.config.Upgrade_1_RimsUpgrades[equippment[1]].Acceleration;
		accelerationModifier += gameInstance.config.Upgrade_2_SpoilerUpgrades[equippment[2]].Acceleration;
		accelerationModifier += gameInstance.config.Upgrade_3_TurboUpgrades[equippment[3]].Acceleration;
		
		// clamps accelératino modifier in 0 - 1 range in order to interpolate between bae value and 0 ( max acceleration )
		accelerationModifier = Mathf.Clamp01( accelerationModifier );
		// For example, with a base of 2 and a summed modifier of 0.25 the result is 1.5; a sum of
		// 1.3 clamps to 1 and gives 0.
		newUpgradesConfig.Acceleration = Mathf.Lerp( baseValue ,0 ,accelerationModifier );
		
		// update handling modifier
		float handlingModifier = 0;
		handlingModifier += gameInstance.config.Upgrade_0_BullBarUpgrades[equippment[0]].Handling;
		handlingModifier += gameInstance.config.Upgrade_1_RimsUpgrades[equippment[1]].Handling;
		handlingModifier += gameInstance.config.Upgrade_2_SpoilerUpgrades[equippment[2]].Handling;
		handlingModifier += gameInstance.config.Upgrade_3_TurboUpgrades[equippment[3]].Handling;
		
		// clamps handling modifier in -1,1 range
		newUpgradesConfig.Handling = Mathf.Clamp( handlingModifier , -1 , 1 );
		
		
		// update turbo modifier
		float turboModifier = 0;
		turboModifier += gameInstance.config.Upgrade_0_BullBarUpgrades[equippment[0]].Turbo;
		turboModifier += gameInstance.config.Upgrade_1_RimsUpgrades[equippment[1]].Turbo;
		turboModifier += gameInstance.config.Upgrade_2_SpoilerUpgrades[equippment[2]].Turbo;
		turboModifier += gameInstance.config.Upgrade_3_TurboUpgrades[equippment[3]].Turbo;
		
		// clamps turbo modifier in -1,1 range
		newUpgradesConfig.Turbo = Mathf.Clamp( turboModifier , -1 , 1 );
		

		// A new object is built on every call; only Start stores it in UpgradesModifier, so other
		// callers must assign the result themselves.
		return newUpgradesConfig;
	}
	
}
