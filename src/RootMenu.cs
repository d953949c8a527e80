/*
 * Drives a rotating 3D front-end menu. Once save data is loaded, it spawns one menu model per car
 * under a shared anchor and keeps only the selected one active. It then rescales menu positions to
 * the screen aspect and turns to the menu the game context asks for. Each entry of m_MenuArray
 * sits at a fixed yaw step, and Transition eases the root between two indices while cross-fading
 * their alphas; click callbacks start it only when neither this root nor the top or bottom bar is
 * mid-transition. Update syncs the garage lock and price sprites every frame, FixedUpdate spins
 * the scenery, and fades use a full-screen sprite timed in real time.
 */
using UnityEngine;
using System.Collections;

public class RootMenu : MonoBehaviour
{
	/// <summary>
	/// Indexed by focus: RotateScenery labels 0 title, 1 play, 2 career, 3 garage, 4 options, 5
	/// multi, and index times m_fDeltaAngle gives each menu's yaw.
	/// </summary>
	public Menu[] m_MenuArray;

	public MoneyBar                 m_MoneyBar;
    public StarBar					m_StarBar;
    public PlayerTitleBar			m_PlayerTitleBar;

	/// <summary>
	/// Changes only when a Transition finishes, so during a turn it still names the menu being
	/// left.
	/// </summary>
	private int 		m_nCurrentFocus 	= 0;
	/// <summary>
	/// True for the whole of a Transition; IsTransitionning combines it with the bars' own flags to
	/// reject overlapping clicks.
	/// </summary>
	private bool 		m_bTransitionning 	= false;

	public TopBar 		m_TopBar;
	public BottomBar 	m_BottomBar;
	public BuyPopup 	m_BuyPopup;

	// bumer car
	public Transform	m_CarLocation;
    public Transform    m_Bumper;
    /// <summary>
    /// Both are captured in Start after the cars spawn; Update adds its sway to the euler, and the
    /// slide-in starts 10 up and 50 forward of the visible position.
    /// </summary>
    private Vector3     m_v3BumperLocalEuler;
    private Vector3     m_v3BumperVisiblePos;

	// fader
	public PackedSprite m_Fader;
	/// <summary>
	/// True while a FadeIn or FadeOut loop is running.
	/// </summary>
	public bool 		m_bIsFading 	= false;

	// cars
	public GameObject[]    	m_PlayerCars;
     
    // Draggin
    private float           m_RotSpeed;   
	/// <summary>
	/// While this button's state is ACTIVE, RotateScenery follows horizontal mouse drag instead of
	/// auto-rotating.
	/// </summary>
	public UIButton 		m_DraggingBG;

	public Transform		m_Socle;
	public Transform		m_ExtraRot;

	/// <summary>
	/// Six menus at 60 degrees cover a full turn; going from focus 1 to 5 runs from 60 to 300, and
	/// LerpAngle takes the short way, a -120 degree turn through 0.
	/// </summary>
	private float			m_fDeltaAngle			= 60.0f;
	public float			m_fTransitionDuration 	= 1.0f;
    /// <summary>
    /// Amplitude in degrees of the sine sway Update applies to the bumper's z axis.
    /// </summary>
    public float            bumperAngle             = 4.0f;
    /// <summary>
    /// Degrees per second the scenery drifts toward on any non-title menu when not dragging.
    /// </summary>
    public float            m_AutoRotSpeed          = 10.0f;

    // CameraMod
    public SpriteText       m_CameraModText;
	// ARROW BAR
	public UIButton 	m_ArrowBarSprite;

	//BUY BUTTON
	public PackedSprite 		m_CarLock;
	public PackedSprite 		m_CarDollar;
	public PackedSprite 		m_CarDollarOver;
	public SpriteText   		m_CarDollarPrice;
	/// <summary>
	/// Refreshed by Update from the selected car's price unless that car is freemium-locked with no
	/// popup open; CarClicked charges this value.
	/// </summary>
	private int					m_nPriceCurrentCar;

	// for main menu
	public UIButton m_TitleButton;
	public UIButton m_CarrerButton;
	public UIButton m_BtnCameraModTitle1;
	public UIButton m_BtnCameraModTitle2;
    /// <summary>
    /// 0 means helicam with micromachine on, 1 means free camera; InitButton syncs it and
    /// ChangeStateCameraMod flips it.
    /// </summary>
    int m_modState;
	public UIButton3D 	m_CarButton;
	public Transform 	iPhoneQuit;
	
	/// <summary>
	/// Keeps Update idle until Start has spawned the cars and captured the bumper pose.
	/// </summary>
	private bool 		m_bIsInitDone = false;

    /// <summary>
    /// Mouse x from the previous RotateScenery step, so drag speed uses the per-step change.
    /// </summary>
    private float       fPrevX;

    /// <summary>
    /// Waits frame by frame for save data, since unlock state and the selected car come from it;
    /// only then are menu cars spawned.
    /// </summary>
    private IEnumerator Start()
    {
        GameContext gameCtx = GameSingleton.Instance.context;

		while( ! gameCtx.IsSaveDataLoaded() )
		{
			yield return new WaitForEndOfFrame();
		}

		Time.timeScale = 1;

        AssetHolder ah = AssetHolder.get();

		int nCarCount      = ah.GetCarCount();
		int nCurrentCar    = gameCtx.selectedCar;

		m_PlayerCars 	   = new GameObject[nCarCount];

		for( int i=0; i<nCarCount; ++i )
		{
			// All menu cars share one spot by being created at m_CarLocation's pose and parented
			// under it, so its index equals the car id.
			m_PlayerCars[i] = (GameObject)Instantiate( AssetHolder.get().GetMenu_Car(i) , m_CarLocation.position, m_CarLocation.rotation );
			m_PlayerCars[i].transform.parent = m_CarLocation;

			// Locked cars get a WireFrame on each mesh renderer's object; ConfirmBuyCurrentCar
			// disables them after a purchase.
			if(!gameCtx.IsCarUnlocked(i))
			{
				MeshRenderer[]         allRenderer = m_PlayerCars[i].GetComponentsInChildren<MeshRenderer>();
				foreach(MeshRenderer rd in allRenderer)
				{
					rd.gameObject.AddComponent<WireFrame>();
				}
			}
			
			TrailRenderer[] trails = m_PlayerCars[i].GetComponentsInChildren<TrailRenderer>();
			foreach(TrailRenderer t in trails)
			{
				t.enabled = false;
			}

			// Only the selected car stays active; BackToTitleClicked switches active cars when it
			// changes the selection.
			if( nCurrentCar != i )
			{
				m_PlayerCars[i].SetActiveRecursively( false );
			}
		}
		// The car in view shows its saved paint and sticker, as CarScroller does for the others.
		m_PlayerCars[nCurrentCar].GetComponent<lwCar_Custom>().UpdateCustom();
		
		// Captured after spawning so the sway and slide-in are relative to the scene's own pose.
		m_v3BumperLocalEuler = m_Bumper.localEulerAngles;
        m_v3BumperVisiblePos = m_Bumper.position;
		
		// Starter runs up to its first yield right here, so on a first start the bumper is already
		// offset before Update begins.
		StartCoroutine( Starter() );
		m_bIsInitDone = true;
    }
	
	/// <summary>
	/// On the session's first menu start the bumper is pushed off to its slide-in start; after one
	/// frame it sets the camera button text, rescales menu positions and picks the opening menu.
	/// </summary>
	private IEnumerator Starter()
	{
		GameContext ctx = GameSingleton.Instance.context;

		if( ctx.m_bIsFirstStartMenu )
		{
			ctx.m_bIsFirstStartMenu = false;
			m_Bumper.position = m_v3BumperVisiblePos + new Vector3( 0.0f, 10.0f, 50.0f );
		}	
		yield return null;
		InitButton();
 
		// update menu pos due to screen ratio
		float fRatio = Camera.main.aspect;
		// The factor is 0.3 + 0.7 * (aspect * 0.75): a 4:3 screen gives 1.0 and keeps positions,
		// 16:9 gives about 1.23 and pushes menus outward.
		float fRadiusFactor = fRatio * 0.75f;
		fRadiusFactor = 0.3f + fRadiusFactor * ( 1.0f - 0.3f ); 
		
		int nMenuCount = m_MenuArray.Length;
		for( int i=0; i<nMenuCount; ++i )
		{
			Menu menu = m_MenuArray[i];
			menu.InitDelegate( this );
			// Only menu 0 starts visible and interactive.
			menu.SetAlpha( i==0 ? 1.0f : 0.0f );
			menu.ToggleControlState( i==0 );
			
			menu.ApplyCommonEffects();
			
			// Slider world positions are saved before the menu moves and then set from the scaled
			// saved values, so they end scaled whatever moving the menu did to them; only menus
			// with exactly three sliders get this.
			Vector3[] v3PosArray = null;
			
			if( menu.m_SliderArray != null &&
				menu.m_SliderArray.Length == 3 )
			{
				v3PosArray = new Vector3[3];
				for( int j=0; j<3; ++j )
				{
					v3PosArray[j] = menu.m_SliderArray[j].transform.position;
				}
			}
			
			Vector3 v3Pos = menu.transform.position;
			// Only x and z are scaled, so height is kept and menus move radially about the world's
			// vertical axis.
			v3Pos.x *= fRadiusFactor;
			v3Pos.z *= fRadiusFactor;
			menu.transform.position = v3Pos;
			
			if ( menu.m_SliderArray != null &&
				menu.m_SliderArray.Length == 3 )
			{
				for( int j=0; j<3; ++j )
				{
					v3Pos = v3PosArray[j];
					v3Pos.x *= fRadiusFactor;
					v3Pos.z *= fRadiusFactor;
					menu.m_SliderArray[j].transform.position = v3Pos;
				}
			}
		}

		// Set when coming back from a race: the menu matching ctx.raceMode opens instead of the
		// title, and the flag is cleared so later entries go to the title.
		if( ctx.m_bGetToCorrectRaceMenu )
		{
			Debug.Log( " Race mode : " + ctx.raceMode.ToString () );

			if( ctx.raceMode == RaceMode.FreeRun )
			{
				// Menu 0's controls are switched off here, since Transition turns on only the
				// target's controls.
				StartCoroutine( Transition( 1 ) );
				m_TopBar.SetupFreeRun();
				m_TopBar.SetVisible( true );
				
				ToggleShowBars( true );
				
				m_MenuArray[0].SetAlpha( 0.0f );
				m_MenuArray[0].ToggleControlState( false );
				
				m_MenuArray[1].ActiveFreeRunMode(true);
				m_MenuArray[1].LaunchToggleFreeRunMode();
			}
			else if( ctx.raceMode == RaceMode.Career )
			{
				StartCoroutine( Transition( 2 ) );
				m_TopBar.SetupCup(ctx.cupIdx);
				m_TopBar.SetVisible( true );
				
				ToggleShowBars( true );
				
				m_MenuArray[0].SetAlpha( 0.0f );
				m_MenuArray[0].ToggleControlState( false );
				CareerScroller scroller = m_MenuArray[2].GetComponent<CareerScroller>();
				scroller.SetCupFocus( ctx.cupIdx );
			}
			else if( ctx.raceMode == RaceMode.Multi )
			{
				ToggleShowBars( true );
				StartCoroutine( Transition( 5 ) );
				m_TopBar.SetupMulti();
				// In multi the top bar is prepared but left hidden until HostClicked shows it.
				m_TopBar.SetVisible( false );
				
				m_MenuArray[0].SetAlpha( 0.0f );
				m_MenuArray[0].ToggleControlState( false );
			}
			else
			{
				ToggleShowBars( true );
				// A 0 to 0 transition is allowed; the error log skips focus 0.
				StartCoroutine( Transition( 0 ) );
			}

			ctx.m_bGetToCorrectRaceMenu = false;
			// The one-second fade from black runs while the turn is under way.
			yield return StartCoroutine( FadeIn( 1.0f , Color.black ) );
		}
		else
		{
			// On a normal entry the fade completes first, then the bumper slides in, always
			// starting from the offset pose.
			StartCoroutine( Transition( 0 ) );
            yield return StartCoroutine( FadeIn( 1.0f , Color.black ) );
            StartCoroutine( BumperTransition( m_v3BumperVisiblePos + new Vector3( 0.0f, 10.0f, 50.0f ),
                                                m_v3BumperVisiblePos ) );
		}
	}

	/// <summary>
	/// Alpha falls from 1 to 0 over duration seconds of real time, so it also runs while timeScale
	/// is 0; a zero duration skips the loop and ends fully transparent with the renderer off.
	/// </summary>
	public IEnumerator FadeIn( float duration, Color fadeColor )
	{
			m_bIsFading = true;
			
			 m_Fader.renderer.enabled = true;
			m_Fader.SetColor( fadeColor );
			
			float fStartTime = Time.realtimeSinceStartup;
			float fTimeAccu  = 0.0f;

			while( fTimeAccu < duration )
			{
				m_Fader.SetColor( new Color(fadeColor.r, fadeColor.g, fadeColor.b, 1 - fTimeAccu/duration  ));
				fTimeAccu = Time.realtimeSinceStartup - fStartTime;
				yield return null;
			}
			
			m_Fader.SetColor( new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0));
			m_Fader.renderer.enabled = false;
			m_bIsFading = false;

			yield return null;
	}

	/// <summary>
	/// Alpha rises from 0 to 1 and the renderer stays enabled at full opacity, keeping the screen
	/// covered until the next level loads.
	/// </summary>
	public IEnumerator FadeOut( float duration, Color fadeColor )
	{
		m_bIsFading = true;
		
		 m_Fader.renderer.enabled = true;
		m_Fader.SetColor( new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0) );
		
		float fStartTime = Time.realtimeSinceStartup;
		float fTimeAccu  = 0.0f;
		
		while( fTimeAccu < duration )
		{
			m_Fader.SetColor( new Color(fadeColor.r, fadeColor.g, fadeColor.b, fTimeAccu/duration));
			fTimeAccu = Time.realtimeSinceStartup - fStartTime;
			yield return null;
		}
			
		m_Fader.SetColor(new Color(fadeColor.r, fadeColor.g, fadeColor.b, 1));
		m_bIsFading = false;
				
		yield return null;		
	}
	
	
    /// <summary>
    /// Run from FixedUpdate; every focus except the title turns on auto-rotation, and the title
    /// eases back to face front.
    /// </summary>
    private void RotateScenery()
    {
		bool bMoveCamera = false;
		// moves character cam around cars
		switch( m_nCurrentFocus )
		{
		case 0: // title
			break;
        case 1: // play
			bMoveCamera = true;
			break;
        case 2: // career
			bMoveCamera = true;
			break;
		case 3: // garage
			bMoveCamera = true;
			break;
        case 4: // options
			bMoveCamera = true;
			break;
        case 5: // multi
			bMoveCamera = true;
			break;
		}
		
		Vector3 v3CurrentAngle = m_ExtraRot.localEulerAngles;
		
		float   fDeltaToFront = Mathf.DeltaAngle(v3CurrentAngle.y, 0);
		
		
        if ( m_DraggingBG.controlState == UIButton.CONTROL_STATE.ACTIVE )
        {
            // Speed resets on mouse down because fPrevX is from before the press.
            if (Input.GetMouseButtonDown(0))
            {
                m_RotSpeed = 0;
            }
            else
            {
                // Dragging 10 pixels right in one step gives -40 degrees per second.
                m_RotSpeed = -4f * ( Input.mousePosition.x - fPrevX );
            }
        }
		else if ( bMoveCamera )
		{
            // Auto-rotation keeps the current spin direction and eases toward that direction's
            // full speed.
            if ( m_RotSpeed >= 0 )
                m_RotSpeed = Mathf.Lerp(m_RotSpeed, m_AutoRotSpeed, Time.deltaTime);
            else
                m_RotSpeed = Mathf.Lerp(m_RotSpeed, -m_AutoRotSpeed, Time.deltaTime);

		}
		else
		{   
			// The target speed is a quarter of the signed angle to front, so the pull fades as the
			// scenery gets closer.
			m_RotSpeed = Mathf.Lerp( m_RotSpeed, fDeltaToFront*0.25f, Time.deltaTime );
		}
        fPrevX = Input.mousePosition.x;

		v3CurrentAngle.y += Time.deltaTime * m_RotSpeed;
		// Keeps the yaw in [0, 360).
		v3CurrentAngle.y = Mathf.Repeat( v3CurrentAngle.y, 360 );
		
		m_ExtraRot.localEulerAngles = v3CurrentAngle;
    }

    void Update()
    {
        if (!m_bIsInitDone)
            return;

        // bumper rotation
        Vector3 eulerAngles;
        if (Shader.globalMaximumLOD <= 200)
        {
            // The sway is bumperAngle * sin(real time) on z; at shader LOD 200 or below x is also
            // tilted by -3.
            eulerAngles = new Vector3(-3, 0f, bumperAngle * Mathf.Sin(Time.realtimeSinceStartup)) + m_v3BumperLocalEuler;
        }
        else
        {
            eulerAngles = new Vector3(0f, 0f, bumperAngle * Mathf.Sin(Time.realtimeSinceStartup)) + m_v3BumperLocalEuler;
        }
        m_Bumper.localEulerAngles = eulerAngles;

		GameContext                                         ctx = GameSingleton.Instance.context;
		int nCurrentCar 										= ctx.selectedCar;


		// A freemium-locked car shows the lock and "not available" and returns before the price is
		// read.
		if (ctx.IsCarLockedInFreemium(nCurrentCar) && ! m_BuyPopup.IsPopupOpened)
		{
			m_CarDollarPrice.Text								= lwLangManager.GetInstance().GetString("str_menu_notAvailable");
			m_CarLock.renderer.enabled  						= true;
			m_CarDollar.renderer.enabled						= false;
			m_CarDollarOver.renderer.enabled					= false;
			m_CarDollarPrice.renderer.enabled					= true;
			return;
		}
		
		m_nPriceCurrentCar 										= AssetHolder.get().Car_Custom.carPrices[ctx.selectedCar].CarPrice;

		m_CarDollarPrice.Text 									= "$" + m_nPriceCurrentCar;

		// Every branch requires the popup closed; while it is open the sprites stay as
		// RenderCarButton left them.
		if (ctx.IsCarUnlocked (nCurrentCar) && !m_BuyPopup.IsPopupOpened) {
			m_CarLock.renderer.enabled  						= false;
			m_CarDollar.renderer.enabled						= false;
			m_CarDollarOver.renderer.enabled					= false;
			m_CarDollarPrice.renderer.enabled					= false;
		} else if(ctx.IsCarUnlockable(nCurrentCar) && !m_BuyPopup.IsPopupOpened) {
			m_CarLock.renderer.enabled  						= false;
			m_CarDollarPrice.renderer.enabled					= true;
			// Hovering the car swaps the dollar sprite for its hover variant.
			if(m_CarButton.controlState == UIButton3D.CONTROL_STATE.OVER)
			{
				m_CarDollar.renderer.enabled					= false;
				m_CarDollarOver.renderer.enabled				= true;
			}
			else
			{
				m_CarDollar.renderer.enabled					= true;
				m_CarDollarOver.renderer.enabled				= false;
			}
		} else if(!ctx.IsCarUnlockable(nCurrentCar) && !m_BuyPopup.IsPopupOpened) {
			m_CarLock.renderer.enabled  						= true;
			m_CarDollar.renderer.enabled						= false;
			m_CarDollarOver.renderer.enabled					= false;
			m_CarDollarPrice.renderer.enabled					= true;
		}
    }
    
    private void FixedUpdate()
    {
        RotateScenery();
    }

    /// <summary>
    /// Turns the root from the current menu's yaw to the target's, cross-fading both menus' alpha
    /// and carrying the socle along.
    /// </summary>
    protected IEnumerator Transition( int nTransitionningTo )
    {
		if( nTransitionningTo == m_nCurrentFocus && m_nCurrentFocus != 0)
			Debug.LogError( "trying to transition from " + m_nCurrentFocus + " to " + nTransitionningTo );
		
		m_bTransitionning = true;

        float fTransitionRatio = 0;
        float fStartAngle = m_nCurrentFocus * m_fDeltaAngle;
        float fEndAngle = nTransitionningTo * m_fDeltaAngle;
		
		// The socle's offset from the start yaw is taken once and kept for the whole turn.
		float deltaAngleSocle = Mathf.DeltaAngle(fStartAngle, m_Socle.transform.localEulerAngles.y);

        while (fTransitionRatio < 1.0f)
        {
            // A turn lasts m_fTransitionDuration seconds of game time.
            fTransitionRatio = Mathf.Clamp01(fTransitionRatio + Time.deltaTime / m_fTransitionDuration);

			// Cosine ease: 0 at the start, 0.5 halfway, 1 at the end, slow at both ends.
			float fLerpParam = .5f - Mathf.Cos( fTransitionRatio * Mathf.PI ) * .5f;
			
            float fCurrentAngle = Mathf.LerpAngle(fStartAngle, fEndAngle, fLerpParam);

            transform.localEulerAngles = new Vector3( 0, fCurrentAngle, 0 );
			
			m_MenuArray[m_nCurrentFocus].SetAlpha(1.0f - fLerpParam);
			m_MenuArray[nTransitionningTo].SetAlpha(fLerpParam);
			
			float fCurrentSocleAngle = fCurrentAngle + deltaAngleSocle;
			m_Socle.transform.localEulerAngles = new Vector3( 0, fCurrentSocleAngle, 0 );

            yield return null;
        }

        // Focus changes only after the loop, and only the target's controls are re-enabled;
        // callers disable the source menu's controls themselves.
        m_nCurrentFocus = nTransitionningTo;

        transform.localEulerAngles = new Vector3( 0 , fEndAngle, 0 );
		m_MenuArray[m_nCurrentFocus].ToggleControlState( true );

		m_bTransitionning = false;
    }

    /// <summary>
    /// Moves the bumper in world space with the same cosine ease and duration as Transition.
    /// </summary>
    protected IEnumerator BumperTransition( Vector3 v3StartPosition, Vector3 v3EndPosition )
    {
        float fTransitionRatio = 0;

        while (fTransitionRatio < 1.0f)
        {
            fTransitionRatio = Mathf.Clamp01(fTransitionRatio + Time.deltaTime / m_fTransitionDuration);

            float fLerpParam = .5f - Mathf.Cos(fTransitionRatio * Mathf.PI) * .5f;

            m_Bumper.position = Vector3.Lerp(v3StartPosition, v3EndPosition, fLerpParam);

            yield return null;
        }
    }
	
	/// <summary>
	/// Callbacks use this combined check so no click starts a turn while either bar is still
	/// animating.
	/// </summary>
	public bool IsTransitionning()
	{
		return m_bTransitionning || m_TopBar.isTransitionning() || m_BottomBar.isTransitionning();
	}

    public bool IsRootMenuTransitionning()
    {
        return m_bTransitionning;
    }

    /// <summary>
    /// Non-unlockable cars toggle the lock sprite, unlockable ones the dollar sprite; the price
    /// text follows either way.
    /// </summary>
    public void RenderCarButton(bool bEnabled)
    {
        GameContext ctx = GameSingleton.Instance.context;
        int nCurrentCar = ctx.selectedCar;

        if (!ctx.IsCarUnlockable(nCurrentCar))
            m_CarLock.renderer.enabled = bEnabled;
        else
            m_CarDollar.renderer.enabled = bEnabled;
           
        m_CarDollarPrice.renderer.enabled = bEnabled;
    }

	/// <summary>
	/// Waits for the popup; on yes it unlocks the car, removes its wireframes, reapplies paint and
	/// upgrades, refreshes garage text and shows the money bar, and on no nothing changes.
	/// </summary>
	private IEnumerator ConfirmBuyCurrentCar( int nCost )
	{
		RenderCarButton(false);
		
		yield return StartCoroutine( m_BuyPopup.ConfirmBuy(nCost) );
		
		if( m_BuyPopup.m_bResponse )
		{
			GameContext ctx = GameSingleton.Instance.context;
			
			ctx.UnlockCar( ctx.selectedCar );

            WireFrame[] wireFrameArray = m_PlayerCars[ctx.selectedCar].GetComponentsInChildren<WireFrame>();
            foreach (WireFrame wireFrame in wireFrameArray)
            {
                wireFrame.DisableWireFrame();
            }
			m_PlayerCars[ctx.selectedCar].GetComponent<lwCar_Custom>().UpdateCustom();
			m_PlayerCars[ctx.selectedCar].GetComponent<lwCar_Upgrades>().UpdateUpgrades();
			
			GameSingleton.Instance.context.PlayOneShotSFX( SFX.Cash );
			
			m_MenuArray[3].GetComponent<CarScroller>().UpdateLockedButtonCarText();
			
			yield return StartCoroutine(m_MoneyBar.Show());
		}
	}
    

    public IEnumerator UpdateStarCountBar()
    {
        yield return StartCoroutine(m_StarBar.Show());
    }




    /// <summary>
    /// Matches m_modState and the title button text to the stored micromachine setting.
    /// </summary>
    public void InitButton()
	{
		GameContext ctx = GameSingleton.Instance.context;
		bool bMicromachine = ctx.GetIsMicromachine();

		if( bMicromachine ){
			m_modState = 0;
			m_TitleButton.Text = lwLangManager.GetInstance().GetString( "str_menu_camera_helicam" );
		}else{
			m_modState = 1;
			m_TitleButton.Text = lwLangManager.GetInstance().GetString( "str_menu_camera_libre" );
		}
	}

    public void ChangeStateCameraMod()
    {
		GameContext ctx = GameSingleton.Instance.context;
        bool bMicromachine = false;
		// From 0 it goes to 1, free camera; from 1 it passes 1 and wraps to 0, helicam; the choice
		// is written back to the context.
		m_modState++;
        if (m_modState > 1)
        {
	     m_modState = 0;
            bMicromachine = true;
			m_TitleButton.Text = lwLangManager.GetInstance().GetString( "str_menu_camera_helicam" );
        }
        else
        {
            bMicromachine = false ;
			m_TitleButton.Text = lwLangManager.GetInstance().GetString( "str_menu_camera_libre" );
        }
		ctx.SetIsMicromachine(bMicromachine) ;
    }

	public void CarClicked()
	{
		GameContext ctx = GameSingleton.Instance.context;

		// Leaving multi tears down network data first, even when the transition check below then
		// rejects the click.
		if(ctx.raceMode == RaceMode.Multi)
		{
			ctx.DestroyConcurrentData();
			ctx.DestroyNetworkObject();
			ctx.raceMode = RaceMode.FreeRun;
		}

		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning CarClicked" );
			return;
		}

		// In the garage the click is a purchase attempt, elsewhere it turns to the garage.
		if( m_nCurrentFocus == 3 )
		{
			// buy/not available/too expensive

			int                                    nCost  = m_nPriceCurrentCar;

            int nCurrentCar = ctx.selectedCar;

			if(ctx.IsCarLockedInFreemium(nCurrentCar))
			{
				return;
			}
			
			if( !ctx.IsCarUnlocked(nCurrentCar) )
			{
				if( ctx.IsCarUnlockable(nCurrentCar) ) 
				{
					if( nCost <= ctx.GetPlayerCash())
					{
						RenderCarButton( false );
						StartCoroutine( ConfirmBuyCurrentCar( nCost ) );
						
					}
					else
					{
						RenderCarButton( false );
						StartCoroutine( m_BuyPopup.CantBuy( nCost ) );
					}
				}
				else if( nCurrentCar > 0 ) //if we are not on first case we should tell the player how to unlock it (according to game design query)
				{
					// The key is the car index padded to two digits, so car 3 asks for
					// "str_menu_cup03"; car 0 gets no popup.
					string sCupName = lwLangManager.GetInstance().GetString("str_menu_cup" + string.Format("{0:00}", nCurrentCar));
					RenderCarButton( false );
					StartCoroutine( m_BuyPopup.CantUnlockCar( sCupName ) );
				}
			}
		}
		else
		{	
			//display the Locked button again if the car isn't unlocked by player
			m_MenuArray[3].GetComponent<CarScroller>().UpdateLockedButtonCarText();

			m_MenuArray[m_nCurrentFocus].ToggleControlState( false );
	
			GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
	
			if( m_TopBar.m_bIsVisible )
			{
				m_TopBar.SetVisible( false );
			}
			
			if( m_BottomBar.m_bIsVisible )
			{
				m_BottomBar.SetVisible( false );
			}
			
			ToggleShowBars( true );
			StartCoroutine( Transition( 3 ) );
		}			
	}
	
	#region Game Callbacks
	
	// CARREER
	public void GarageClicked(IUIObject obj)
	{
		CarClicked();
	}

	/// <summary>
	/// Quits only if the confirmation popup answers yes.
	/// </summary>
	public void QuitGame(IUIObject obj)
	{
		StartCoroutine( ConfirmQuit() );
	}
	
	private IEnumerator ConfirmQuit()
	{
		yield return StartCoroutine( m_BuyPopup.ConfirmQuit( ) );	
		if( m_BuyPopup.m_bResponse )
		{
			Application.Quit();						
		}
	}
	
	// MAIN
	public void SoloClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning PlayClicked" );
			return;
		}
		
		m_MenuArray[m_nCurrentFocus].ToggleControlState( false );
		
		ToggleShowBars( true );
		
		StartCoroutine(Transition(1));
	}	
	
	public void MultiClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning MultiClicked" );
			return;
		}
		
		m_MenuArray[m_nCurrentFocus].ToggleControlState( false );
		
		ToggleShowBars( false );
		
		StartCoroutine(Transition(5));
	}
	
	public void JoinClicked(IUIObject obj)
	{
		
	}
	
	/// <summary>
	/// The multi top bar is set up only when hidden, so a visible bar is not reset.
	/// </summary>
	public void HostClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning FreeRunClicked" );
			return;
		}
		
		if( !m_TopBar.m_bIsVisible )
		{
			m_TopBar.SetupMulti();
		}
		
		m_TopBar.SetVisible( true );
	}

	public void OptionClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning OptionClicked" );
			return;
		}
		
		ToggleShowBars( false );
		
		m_MenuArray[m_nCurrentFocus].ToggleControlState( false );
		StartCoroutine(Transition(4));
	}
	
	public void CareerClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning CareerClicked" );
			return;
		}
		
		m_MenuArray[m_nCurrentFocus].ToggleControlState( false );
		
		ToggleShowBars( true );
		StartCoroutine(Transition(2));
	}
	
	/// <summary>
	/// Toggles the top bar, setting it up only when it is about to be shown.
	/// </summary>
	public void FreeRunClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning FreeRunClicked" );
			return;
		}
		
		ToggleShowBars( true );
		
		if( !m_TopBar.m_bIsVisible )
		{
			m_TopBar.SetupFreeRun();
		}
		
		m_TopBar.SetVisible( ! m_TopBar.m_bIsVisible );
	}
	
	/// <summary>
	/// Leaving the garage with a locked car selected swaps in the highest-numbered unlocked car.
	/// </summary>
	public void BackToTitleClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning BackToTitleClicked" );
			return;
		}
		
		InitButton();
		
		m_BottomBar.m_TextBar.SetText( lwLangManager.GetInstance().GetString( "str_none" ) );
		
		if( m_nCurrentFocus == 3 )
		{
			GameContext ctx = GameSingleton.Instance.context;
			int nCarID = ctx.selectedCar;

			if(!ctx.IsCarUnlocked(nCarID))
			{
				// Scans down from the last car id and relies on at least one car being unlocked.
				int nTryCarUnlocked = AssetHolder.get().GetCarCount() - 1;
				while(!ctx.IsCarUnlocked(nTryCarUnlocked))
				{
					--nTryCarUnlocked;
				}

				m_PlayerCars[nCarID].SetActiveRecursively( false );

				ctx.selectedCar = nTryCarUnlocked;
				m_PlayerCars[nTryCarUnlocked].SetActiveRecursively ( true );
			}
		}

				
		m_TopBar.SetVisible( false );
		m_BottomBar.SetVisible( false );

		m_MenuArray[m_nCurrentFocus].ToggleControlState( false );
		
		ToggleShowBars( false );
		
		StartCoroutine(Transition(0));
	}	
	
	public void BackToSoloClicked(IUIObject obj)
	{
		if( IsTransitionning() )
		{
			Debug.LogWarning( "Already Transitioning BackToSoloClicked" );
			return;
		}
		
		m_TopBar.SetVisible( false );

		m_MenuArray[m_nCurrentFocus].ToggleControlState( false );
		
		ToggleShowBars( true );
		
		StartCoroutine(Transition(1));
	}
	
	#endregion
	
	
	/// <summary>
	/// Multi spawns the network prefab under the context and hosts without loading a level; a
	/// missing prefab leaves nothing happening; other modes fade to black, then load "Race".
	/// </summary>
	public IEnumerator StartRace()
	{
		GameContext ctx = GameSingleton.Instance.context;
		
		if(ctx.raceMode == RaceMode.Multi)
		{
			m_TopBar.SetVisible(false);

			GameObject nprefab = Resources.Load("Network/UDPNetwork") as GameObject;

			if(nprefab != null)
			{
				ctx.NetworkPrefabInstance = Instantiate(nprefab, Vector3.zero, Quaternion.identity) as GameObject;
				ctx.NetworkPrefabInstance.transform.parent = ctx.transform;
				UDPConnection udpCon = ctx.NetworkPrefabInstance.GetComponent<UDPConnection>();

				if(udpCon != null)
				{
					udpCon.Host();

					m_TopBar.m_TextBar.ForceHidden();
					
					m_TopBar.m_TextBar.SetText( lwLangManager.GetInstance().GetString("str_net_host") );
					m_TopBar.m_TextBar.SetVisible( true );
				}
				
				ctx.netRcpMsg = ctx.NetworkPrefabInstance.GetComponent<NetRcpMsg>();
			}
		}
		else
		{
			yield return StartCoroutine( FadeOut( 1f, Color.black ) );
			ctx.Application_LoadLevel( "Race" );
		}
	}
	
    /// <summary>
    /// Showing refreshes the money and star bars; hiding does nothing.
    /// </summary>
    public void ToggleShowBars(bool bShow)
    {
        if(bShow)
        {
			StartCoroutine(m_MoneyBar.Show());
            StartCoroutine(m_StarBar.Show());
        }
        else
        { 			
        }

    }
}
