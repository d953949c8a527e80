/*
 * Drives one menu screen of the game UI. It wires each button and slider to a handler by its
 * GameObject name, and it copies each button's state onto its child controls and labels. It also
 * fades groups of labels in and out as the credits, free-run and multiplayer sub-modes open and
 * close. Click handlers mostly forward to the RootMenu passed to InitDelegate. Start waits for
 * save data, then sizes the labelled buttons. The three sub-mode coroutines share one pattern:
 * disable every control, fade alpha over m_fTransitionDuration, wait for the root menu's
 * transition, then re-enable everything or leave only a back button usable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Menu : MonoBehaviour
{
    public const float    m_fScaleUpSpeed    = 4.0f;
    public const float    m_fScaleDownSpeed  = 6.0f;
    public const float    m_fScaleUpVal      = 1.2f;
    public const float    m_fScaleDownVal    = 0.8f;
    
    /// <summary>
    /// Controls owned by this menu. Every toggle, fade and wiring method walks these arrays, and
    /// InitDelegate picks each button's handler from its GameObject name.
    /// </summary>
    public UIButton[]     m_ButtonArray;
    public UISlider[]     m_SliderArray;
    public PackedSprite[] m_SpriteArray;
    public SpriteText[]   m_spriteTextArray;

    /// <summary>
    /// Set by InitDelegate. Most click handlers forward to it, and the fade coroutines poll it to
    /// wait for its transitions to finish.
    /// </summary>
    private RootMenu      m_RootMenu;
    
    /// <summary>
    /// Seconds per fade. Each frame the ratio grows by deltaTime/0.5, so at 60 fps a fade takes
    /// about 30 frames.
    /// </summary>
    private float         m_fTransitionDuration = 0.5f;
    /// <summary>
    /// Index in m_SliderArray of the slider named slider_sfx. It stays -1 until InitDelegate finds
    /// one, and Update only checks the knob when it is 0 or more.
    /// </summary>
    private int           m_nNumSfxSlider = -1;

    // Offset between control_text sprites and icons is 0.5f.
    public float          m_fOffsetIcon = 0.5f;
    /// <summary>
    /// True while the credits roll. Update ends them on any key press, and BackToTitleClicked
    /// closes them before it would leave the screen.
    /// </summary>
    private bool          m_bCreditsActive = false;
    /// <summary>
    /// True while the free-run sub-mode is shown. It sets the fade direction in ToggleFreeRunMode
    /// and makes BackToTitleClicked close free run instead of returning to the title. It can also
    /// be set from outside through ActiveFreeRunMode.
    /// </summary>
    private bool          m_bFreeRunActive = false;
    /// <summary>
    /// True once Host or Join was clicked. ToggleMultiMode then fades those labels out, and
    /// BackToSoloClicked clears the flag and fades them back in.
    /// </summary>
    private bool          m_bMultiActive = false;
    /// <summary>
    /// Records that PlaceAllMenuBar has already moved the ScrollLeft arrows out from under their
    /// labels, so the next call first moves them back.
    /// </summary>
    private bool          m_bIsAlreadyPlaced = false;
    
    //Credits scrolling :
    private CreditsScroller m_creditsScroller = null;

    /// <summary>
    /// Label tints per button state, chosen by ApplyCommonEffects. The three-argument Color
    /// constructor gives alpha 1, so applying a tint also makes the label fully opaque.
    /// </summary>
    private Color m_cColorActive   = new Color(1.0f, 1.0f, 1.0f);
    private Color m_cColorOver     = new Color(0.85f, 0.85f, 0.85f);
    private Color m_cColorNotActive= new Color(0.7f, 0.7f, 0.7f);
    private Color m_cColorDisabled = new Color(0.2f, 0.2f, 0.2f);

    private static Dictionary<string, int> dScrollButtonsOffsetCenter;
    private static Dictionary<string, int> dScrollButtonsOffsetLeft;
    
    /// <summary>
    /// Runs as a coroutine. It checks at the end of every frame until the save data is loaded, then
    /// waits two more frames before fetching the credits scroller and laying out the labelled
    /// buttons.
    /// </summary>
    private IEnumerator Start()
    {
        GameContext gameCtx = GameSingleton.Instance.context;
        while (!gameCtx.IsSaveDataLoaded())
        {
            yield return new WaitForEndOfFrame();
        }
        yield return null;
        yield return null;
        m_creditsScroller = GetComponent<CreditsScroller>();
        PlaceAllMenuBar();
        // Shows the bars only if InitDelegate already supplied a root. InitDelegate makes the same
        // call, so whichever of the two runs last shows them.
        if ( m_RootMenu != null )
            m_RootMenu.ToggleShowBars(true);
    }


    /// <summary>
    /// Shows or hides controls without touching their state. This covers buttons and their labels,
    /// sliders together with every renderer beneath them, and sprites with an optional control_text
    /// child label. A CareerScroller on this object, if any, then refreshes its own renderers.
    /// </summary>
    private void ToggleRenderers( bool enabled )
    {
        foreach (UIButton button in m_ButtonArray)
        {
            button.renderer.enabled = enabled;
            if ( button.spriteText != null )
            {
                button.spriteText.renderer.enabled = enabled;
            }
        }
        foreach (UISlider slider in m_SliderArray)
        {
            if ( slider.spriteText != null )
            {
                slider.spriteText.renderer.enabled = enabled;
            }
            slider.renderer.enabled = enabled;
            // GetComponentsInChildren also returns the slider's own renderer, so that renderer is
            // set a second time here with the same value.
            Renderer[] rends = slider.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends)
            {
                rend.enabled = enabled;
            }
        }
        foreach (PackedSprite ps in m_SpriteArray)
        {
            ps.renderer.enabled = enabled;
            if ( ps.transform.FindChild("control_text") != null )
            {
                ps.transform.FindChild("control_text").GetComponent<SpriteText>().renderer.enabled = enabled;
            }
        }

        CareerScroller careerScroller = GetComponent<CareerScroller>();
        if (careerScroller != null)
            careerScroller.UpdateRenderers();
    }
    
    void Update()
    {
        // Gestion du son sur le slider volume SFX
        if (m_nNumSfxSlider >= 0)
        {
            // PlaySFX is called on every frame in which the SFX slider's knob is in its ACTIVE
            // state, so the volume sound plays while the knob is held.
            UISlider slider = m_SliderArray[m_nNumSfxSlider];
            if (slider != null && slider.GetKnob() != null
                && slider.GetKnob().controlState == UIButton.CONTROL_STATE.ACTIVE)
            {
                GameSingleton.Instance.context.PlaySFX(SFX.Volume);
            }
        }

        // Any key press ends the credits, as does Back or the scroller's finished event.
        if (m_bCreditsActive && Input.anyKeyDown)
        {
            StopCredits();
        }
    }
    /// <summary>
    /// Endless coroutine that polls one button per frame and calls ApplyCommonEffects only when its
    /// controlState differs from the last value seen. It starts from the current state, so that
    /// first state gets no effects until it changes. Each InitDelegate call starts another poller
    /// per wired button.
    /// </summary>
    public IEnumerator CheckStateChanges(UIButton btn)
    {
        UIButton.CONTROL_STATE state = btn.controlState;
        while(true)
        {
            if (btn.controlState != state)
            {
                ApplyCommonEffects(btn);
                state = btn.controlState;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Copies a button's state to its direct children. Child buttons get the same state, and any
    /// state other than DISABLED, OVER or ACTIVE maps to NORMAL. Child labels get the matching
    /// tint. Labels under Cars, CameraMod, BGM-Volume and SFX-Volume keep their colour in the three
    /// named states, but still take the not-active tint in the default case.
    /// </summary>
    public void ApplyCommonEffects(UIButton btn)
    {
        switch (btn.controlState)
        {
            case UIButton.CONTROL_STATE.DISABLED:
                // Enumerating a Transform yields only its direct children, so grandchildren are
                // not affected.
                foreach (Transform child in btn.transform)
                {
                    UIButton     c_btn  = child.GetComponent<UIButton>();
                    SpriteText   sp_txt = child.GetComponent<SpriteText>();
                    if ( c_btn != null )
                        c_btn.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                    if ( sp_txt != null && btn.name != "Cars" 
                        && btn.name != "CameraMod"
                        && btn.name != "BGM-Volume"
                        && btn.name != "SFX-Volume")
                        sp_txt.SetColor(m_cColorDisabled);
                }
                break;
            case UIButton.CONTROL_STATE.OVER:
                foreach (Transform child in btn.transform)
                {
                    UIButton     c_btn  = child.GetComponent<UIButton>();
                    SpriteText   sp_txt = child.GetComponent<SpriteText>();
                    if ( c_btn != null )
                        c_btn.SetControlState(UIButton.CONTROL_STATE.OVER);
                    if ( sp_txt != null && btn.name != "Cars" 
                        && btn.name != "CameraMod"
                        && btn.name != "BGM-Volume"
                        && btn.name != "SFX-Volume")
                        sp_txt.SetColor(m_cColorOver);
                }
                break;
            case UIButton.CONTROL_STATE.ACTIVE:
                foreach (Transform child in btn.transform)
                {
                    UIButton     c_btn  = child.GetComponent<UIButton>();
                    SpriteText   sp_txt = child.GetComponent<SpriteText>();
                    if ( c_btn != null )
                        c_btn.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                    if ( sp_txt != null && btn.name != "Cars" 
                        && btn.name != "CameraMod"
                        && btn.name != "BGM-Volume"
                        && btn.name != "SFX-Volume")
                        sp_txt.SetColor(m_cColorActive);
                }
                break;
            default:
                foreach (Transform child in btn.transform)
                {
                    UIButton     c_btn  = child.GetComponent<UIButton>();
                    SpriteText   sp_txt = child.GetComponent<SpriteText>();
                    if ( c_btn != null )
                        c_btn.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                    if ( sp_txt != null )
                        sp_txt.SetColor(m_cColorNotActive);
                }
                break;
        }
    }
    /// <summary>
    /// Fades the whole menu to alphaValue. Renderers are turned off when the value is 0 or below,
    /// and on otherwise. Each control's alpha is then replaced while its RGB is kept. A button with
    /// a label changes only the label, while a slider changes both itself and its label. A sprite
    /// passes its own RGB to its control_text label, so the label takes on the sprite's colour as
    /// well as the alpha.
    /// </summary>
    public void SetAlpha(float alphaValue)
    {
        ToggleRenderers( alphaValue > 0 );
        // i holds the array length for the loop bound and nI is the index.
        for (int i = m_ButtonArray.Length, nI = 0; nI < i; nI++)
        {
            if ( m_ButtonArray[nI].spriteText != null )
            {
                Color col = m_ButtonArray[nI].spriteText.Color;
                m_ButtonArray[nI].spriteText.SetColor(new Color(col.r, col.g, col.b, alphaValue));
            }
            else
            {
                Color col = m_ButtonArray[nI].Color;
                m_ButtonArray[nI].SetColor(new Color(col.r, col.g, col.b, alphaValue));
            }
        }
        for (int i = m_SliderArray.Length, nI = 0; nI < i; nI++)
        {
            Color col = m_SliderArray[nI].Color;
            m_SliderArray[nI].SetColor(new Color(col.r, col.g, col.b, alphaValue));
            if ( m_SliderArray[nI].spriteText != null )
            {
                col = m_SliderArray[nI].spriteText.Color;
                m_SliderArray[nI].spriteText.SetColor(new Color(col.r, col.g, col.b, alphaValue));
            }
        }
        for (int i = m_SpriteArray.Length, nI = 0; nI < i; nI++)
        {
            Color col = m_SpriteArray[nI].Color;
            m_SpriteArray[nI].SetColor(new Color(col.r, col.g, col.b, alphaValue));
            if ( m_SpriteArray[nI].transform.FindChild("control_text") != null )
            {
                m_SpriteArray[nI].transform.FindChild("control_text").GetComponent<SpriteText>().SetColor(new Color(col.r, col.g, col.b, alphaValue));
            }
        }
    }

    /// <summary>
    /// Re-runs the state propagation for each button from its present state, without waiting for a
    /// change the way CheckStateChanges does.
    /// </summary>
    public void ApplyCommonEffects()
    {
        for (int i = m_ButtonArray.Length, nI = 0; nI < i; nI++)
        {
            ApplyCommonEffects(m_ButtonArray[nI]);
        }
    }
    /// <summary>
    /// Sets every button to NORMAL or DISABLED and flips every slider's controlIsEnabled flag.
    /// Enabling sets NORMAL on all buttons whatever state they held before. When enabling, any
    /// CareerScroller then rechecks its arrows.
    /// </summary>
    public void ToggleControlState(bool bEnabled)
    {
        UIButton.CONTROL_STATE controlState = bEnabled ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED;
        for (int i = m_ButtonArray.Length, nI = 0; nI < i; nI++)
        {
            m_ButtonArray[nI].SetControlState(controlState);
        }
        foreach (UISlider slider in m_SliderArray)
        {
            slider.controlIsEnabled = bEnabled;
        }

        if (bEnabled)
        {
            CareerScroller careerScroller = GetComponent<CareerScroller>();
            if(careerScroller != null)
                 careerScroller.EnsureArrowCoherency();
        }
    }
    
    /// <summary>
    /// Binds this menu to its root and wires each control by name. Most buttons get a click handler
    /// and a CheckStateChanges poller. The scroll buttons get only a handler, and Cars, BGM-Volume
    /// and SFX-Volume get only a poller. Cup buttons and unknown names get nothing. Sliders named
    /// slider_bgm and slider_sfx get volume handlers and their stored values. root must be non-null
    /// here, because Garage, Quit and the CareerScroller setup use it.
    /// </summary>
    public void InitDelegate(RootMenu root)
    {
        m_RootMenu = root;
        if ( m_RootMenu != null )
            m_RootMenu.ToggleShowBars(true);


        for (int i=m_ButtonArray.Length, nI=0; nI<i; nI++)
        {
            UIButton btn = m_ButtonArray[nI];
            switch (btn.name)
            {
                case "Solo":
                    btn.SetValueChangedDelegate(PlayClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Multi":
                    // With multiplayer off, the Multi button and all its children are deactivated
                    // rather than just disabled.
                    if  ( GameContext.NET_USE_MULTIPLAYERS )
                    {
                        btn.SetValueChangedDelegate(MultiClicked);
                        StartCoroutine(CheckStateChanges(btn));
                    }
                    else
                    {
                        btn.gameObject.SetActiveRecursively(false);
                    }
                    break;
                case "Join":
                    btn.SetValueChangedDelegate(JoinClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Host":
                    btn.SetValueChangedDelegate(HostClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "BackTitle":
                    btn.SetValueChangedDelegate(BackToTitleClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "BackSolo":
                    btn.SetValueChangedDelegate(BackToSoloClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Career":
                {
                    // In the freemium build, Career is disabled, its handler is cleared and its
                    // label is dimmed to 0.3 grey at half alpha. No poller is started, so later
                    // state changes do not re-tint it.
                    if ( GameContext.FREEMIUM_VERSION )
                    {
                        btn.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                        btn.SetValueChangedDelegate(null);
                        btn.GetComponentInChildren<SpriteText>().SetColor( new Color(0.3f, 0.3f, 0.3f, 0.5f ) );
                    }
                    else
                    {
                        btn.SetValueChangedDelegate(CareerClicked);
                        StartCoroutine(CheckStateChanges(btn));
                    }


                    // When multiplayer is on, Career and FreeRun are both raised by the same 0.3
                    // units, so they stay aligned with each other.
                    if ( GameContext.NET_USE_MULTIPLAYERS )
                    {
                        Vector3 cPos = btn.transform.position;
                        cPos.y += 0.3f;
                        btn.transform.position = cPos;
                    }
                    break;
                }
                case "FreeRun":
                    btn.SetValueChangedDelegate(FreeRunClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    if ( GameContext.NET_USE_MULTIPLAYERS )
                    {
                        Vector3 cPos = btn.transform.position;
                        cPos.y += 0.3f;
                        btn.transform.position = cPos;
                    }
                    break;
                case "Options":
                    btn.SetValueChangedDelegate(OptionClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                // The scroll buttons get no poller, so their state changes never reach
                // ApplyCommonEffects.
                case "ScrollUp":
                    btn.SetValueChangedDelegate(ScrollUpClicked);
                    break;
                case "ScrollDown":
                    btn.SetValueChangedDelegate(ScrollDownClicked);
                    break;
                case "Languages":
                    if (GameContext.s_bOneLanguageOnly)
                    {
                        btn.gameObject.SetActiveRecursively(false);
                    }
                    else
                    {
                        btn.SetValueChangedDelegate(LanguagesClicked);
                        StartCoroutine(CheckStateChanges(btn));
                    }
                    break;
                case "Paintings":
                    btn.SetValueChangedDelegate(PaintingsClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Stickers":
                    btn.SetValueChangedDelegate(StickersClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Upgrades":
                    btn.SetValueChangedDelegate(UpgradesClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Credits":
                    // Under the same one-language flag that deactivates the Languages button,
                    // Credits is moved down 0.2 units.
                    if (GameContext.s_bOneLanguageOnly)
                    {
                        btn.transform.position += Vector3.down * 0.2f;
                    }

                    btn.SetValueChangedDelegate(CreditsClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    // Start sets m_creditsScroller only two frames after this runs, so it is
                    // fetched here for the event below.
                    m_creditsScroller = GetComponent<CreditsScroller>();
                    if(m_creditsScroller)
                    {
                        // When the scroller finishes on its own, it runs the same StopCredits as a
                        // key press or Back. Each InitDelegate call adds one more subscription.
                        m_creditsScroller.CreditsFinishedEvent += StopCredits;
                    }
                    break;
                case "Garage":
                    // The delegate is built from m_RootMenu, so the root must already be set when
                    // a Garage or Quit button is present.
                    btn.SetValueChangedDelegate(m_RootMenu.GarageClicked);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Quit":
                    btn.SetValueChangedDelegate(m_RootMenu.QuitGame);
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "Cars":
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "BGM-Volume":
                    StartCoroutine(CheckStateChanges(btn));
                    break;
                case "SFX-Volume":
                    StartCoroutine(CheckStateChanges(btn));
                    break;

                case "Cup-1":
                case "Cup-2":
                case "Cup-3":
                    break;
                default:
                    break;
            }
        }

        for ( int i = 0; i < m_SliderArray.Length; i++ )
        {
            UISlider slider = m_SliderArray[i];

            switch ( slider.name )
            {
                case "slider_bgm":
                    slider.SetValueChangedDelegate( OnBgmVolumeChange );
                    // The slider is restored from the volume stored in GameContext, after its
                    // change handler has been attached.
                    slider.Value = GameSingleton.Instance.context.GetBgmVolume();
                    break;
                case "slider_sfx":
                    slider.SetValueChangedDelegate( OnSfxVolumeChange );
                    slider.Value = GameSingleton.Instance.context.GetSfxVolume();
                    // Remembered so Update can check this slider's knob each frame.
                    m_nNumSfxSlider = i;
                    break;
            }
        }
        // The career list starts at index 0 and uses the root's top bar.
        CareerScroller cs = GetComponent<CareerScroller>();
        if(cs != null)
            cs.Init(0, root.m_TopBar);
    }
    
    public void PlayClicked(IUIObject obj)
    {
        m_RootMenu.SoloClicked(obj);
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    public void MultiClicked(IUIObject obj)
    {
        // The race mode is stored in the shared context before the root is told about the click.
        GameSingleton.Instance.context.raceMode = RaceMode.Multi;
        m_RootMenu.MultiClicked(obj);
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    /// <summary>
    /// Besides forwarding the click, sets up the client network. It loads the UDPNetwork prefab
    /// from Resources, parents the instance under the GameContext object, asks its UDPConnection to
    /// join and shows the joining text in the top bar. It then stores the NetRcpMsg component on
    /// the context. If the prefab fails to load, the network step is skipped but the Host/Join
    /// fade-out still runs.
    /// </summary>
    public void JoinClicked(IUIObject obj)
    {
        m_RootMenu.JoinClicked( obj );
        GameContext gameCtx = GameSingleton.Instance.context;
        gameCtx.PlayOneShotSFX( SFX.Validate );

        // create UDP connection from prefab
        GameObject netPrefabObj = Resources.Load("Network/UDPNetwork") as GameObject;
        if (netPrefabObj != null)
        {
            gameCtx.NetworkPrefabInstance = 
                Instantiate(netPrefabObj, Vector3.zero, Quaternion.identity) as GameObject;
            gameCtx.NetworkPrefabInstance.transform.parent = gameCtx.transform;
            
            UDPConnection udpCon = gameCtx.NetworkPrefabInstance.GetComponent<UDPConnection>();
            if (udpCon != null)
            {
                udpCon.Join();
                // The top-bar text comes from the language manager under the key str_net_join.
                this.m_RootMenu.m_TopBar.m_TextBar.SetText(lwLangManager.GetInstance().GetString("str_net_join"));
                this.m_RootMenu.m_TopBar.m_TextBar.SetVisible(true);
            }
            
            // Set a handle to the object containing the reliable comm messages Rpc methods.
            gameCtx.netRcpMsg = gameCtx.NetworkPrefabInstance.GetComponent<NetRcpMsg>();
        }
        m_bMultiActive = true;
        StartCoroutine(ToggleMultiMode());

    }
    /// <summary>
    /// Unlike Join, Host creates no network object here. It forwards the click, then fades the Host
    /// and Join labels out.
    /// </summary>
    public void HostClicked(IUIObject obj)
    {
        m_RootMenu.HostClicked( obj );
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
        m_bMultiActive = true;
        StartCoroutine(ToggleMultiMode());

    }
    public void OptionClicked(IUIObject obj)
    {
        m_RootMenu.OptionClicked( obj );
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    public void CareerClicked(IUIObject obj)
    {
        GameSingleton.Instance.context.raceMode = RaceMode.Career;
        m_RootMenu.CareerClicked( obj );
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    public void ScrollUpClicked(IUIObject obj)
    {
        // Needs a CareerScroller on this same object, which is fetched on every click.
        CareerScroller carSc = GetComponent<CareerScroller>();
        carSc.ScrollUp();
        GameSingleton.Instance.context.PlayOneShotSFX(SFX.Validate);
    }
    public void ScrollDownClicked(IUIObject obj)
    {
        CareerScroller carSc = GetComponent<CareerScroller>();
        carSc.ScrollDown();
        GameSingleton.Instance.context.PlayOneShotSFX(SFX.Validate);
    }
    public void LanguagesClicked(IUIObject obj)
    {
        // The Languages, Paintings, Stickers and Upgrades handlers only switch the bottom bar's
        // mode and play the validate sound.
        m_RootMenu.m_BottomBar.Setup(BarMode.Lang);
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    public void PaintingsClicked(IUIObject obj)
    {
        m_RootMenu.m_BottomBar.Setup(BarMode.Color);
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    public void StickersClicked(IUIObject obj)
    {
        m_RootMenu.m_BottomBar.Setup(BarMode.Sticker);
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    public void UpgradesClicked(IUIObject obj)
    {
        m_RootMenu.m_BottomBar.Setup(BarMode.Upgrade);
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
    }
    /// <summary>
    /// Hides the bottom bar, fades every button label and slider out, and starts the scroller.
    /// StopCredits does not show the bottom bar again.
    /// </summary>
    public void CreditsClicked(IUIObject obj)
    {
        m_bCreditsActive = true;
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
        this.m_RootMenu.m_BottomBar.SetVisible(false);
        StartCoroutine(ToggleCreditsMode(true));
        if(m_creditsScroller)
        {
            m_creditsScroller.StartScrolling();
        }

    }
    public void FreeRunClicked(IUIObject obj)
    {
        // The flag is set before the coroutine starts, so the fade hides the Career, FreeRun and
        // Multi labels.
        m_bFreeRunActive = true;
        GameSingleton.Instance.context.raceMode = RaceMode.FreeRun;
        m_RootMenu.FreeRunClicked( obj );
        GameSingleton.Instance.context.PlayOneShotSFX( SFX.Validate );
        LaunchToggleFreeRunMode();
    }
    /// <summary>
    /// In Multi mode the concurrent data and the network object are torn down first. If Host or
    /// Join had been chosen, the Host and Join labels fade back in and the top bar is hidden, and
    /// the menu stays on this screen. Otherwise the root goes back and raceMode drops to FreeRun.
    /// Outside Multi mode the click is only forwarded.
    /// </summary>
    public void BackToSoloClicked(IUIObject obj)
    {
        GameContext gameCtx = GameSingleton.Instance.context;
        gameCtx.PlayOneShotSFX( SFX.Back );
        if (gameCtx.raceMode == RaceMode.Multi)
        {
            gameCtx.DestroyConcurrentData();
            gameCtx.DestroyNetworkObject();
            if (m_bMultiActive)
            {
                m_bMultiActive = false;
                StartCoroutine(ToggleMultiMode());
                this.m_RootMenu.m_TopBar.SetVisible(false);
            }
            else
            {
                m_RootMenu.BackToSoloClicked(obj);
                gameCtx.raceMode = RaceMode.FreeRun;
            }

        }
        else
        {
            m_RootMenu.BackToSoloClicked(obj);
        }
    }
    /// <summary>
    /// Back closes the innermost open sub-mode first. Free run is closed by fading its labels back
    /// and calling the root's FreeRunClicked again. Otherwise the credits are closed, and only when
    /// neither is open does the root return to the title. The back sound plays in every case, after
    /// the action.
    /// </summary>
    public void BackToTitleClicked(IUIObject obj)
    {
        if ( m_bFreeRunActive )
        {
            m_bFreeRunActive = false;
            LaunchToggleFreeRunMode();
            m_RootMenu.FreeRunClicked( obj );
        }
        else if (m_bCreditsActive)
        {
            StopCredits();
        }
        else
        {
            m_RootMenu.BackToTitleClicked( obj );
        }
        GameContext gameCtx = GameSingleton.Instance.context;
        gameCtx.PlayOneShotSFX( SFX.Back );
    }
    public void LaunchToggleFreeRunMode()
    {
        StartCoroutine(ToggleFreeRunMode());
    }
    /// <summary>
    /// Sets the flag without starting a fade. The next LaunchToggleFreeRunMode uses it to choose
    /// the fade direction.
    /// </summary>
    public void ActiveFreeRunMode(bool bActive)
    {
        m_bFreeRunActive = bActive;
    }
    /// <summary>
    /// Shared exit for the credits, reached from a key press, Back, or the scroller's finished
    /// event. It clears the flag, fades the controls back in and stops the scroller.
    /// </summary>
    void StopCredits()
    {
        m_bCreditsActive = false;
        StartCoroutine(ToggleCreditsMode(false));
        if(m_creditsScroller)
        {
            m_creditsScroller.StopScrolling();
        }
    }
    /// <summary>
    /// Fades every button label and every slider out when bActive is true, and in otherwise. All
    /// controls stay disabled during the fade. At 60 fps deltaTime is about 0.0167, so each step
    /// adds about 0.033 and about 30 frames reach 1. Clamp01 makes the last step land exactly on 1.
    /// Afterwards it waits for the root menu's transition. Entering the credits leaves every button
    /// DISABLED, and leaving re-enables everything.
    /// </summary>
    IEnumerator ToggleCreditsMode(bool bActive)
    {
        ToggleControlState( false );
        UIButton[] allButtons = m_ButtonArray;
        UISlider[] allSliders = m_SliderArray;
        float fTransitionRatio = 0.0f;
        while (fTransitionRatio < 1.0f)
        {
            fTransitionRatio = Mathf.Clamp01(fTransitionRatio + (Time.deltaTime/m_fTransitionDuration));
            float alphaValue = bActive ? 1.0f - fTransitionRatio : fTransitionRatio;

            foreach (UIButton button in allButtons)
            {
                // The Unity object checks skip buttons and sliders that have been destroyed.
                if (button && button.spriteText)
                {
                    Color col = button.spriteText.Color;
                    button.spriteText.Color = new Color(col.r, col.g, col.b, alphaValue);
                }
            }
            foreach ( UISlider slider in allSliders ) {
                if ( slider )
                {
                    Color col = slider.Color;
                    slider.Color = new Color(col.r, col.g, col.b, alphaValue);
                }
            }
            yield return null;
        }
        foreach (UIButton button in allButtons)
        {
            if (button.spriteText)
            {
                Color col = button.spriteText.Color;
                // Labels are snapped to exactly 0 or 1 alpha. Sliders keep the final loop value,
                // which is already 0 or 1 because the ratio ends on exactly 1.
                button.spriteText.SetColor(new Color(col.r, col.g, col.b, (bActive ? 0 : 1)));
            }
        }

        while ( m_RootMenu.IsTransitionning() )
        {
            yield return null;
        }
        if ( bActive )
        {
            foreach (UIButton button in allButtons)
            {
                button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
        }
        else
        {
            ToggleControlState( true );
        }
    }
    /// <summary>
    /// Finds Career, FreeRun, Multi and BackTitle by name. Each must exist in m_ButtonArray with a
    /// label, since all four are used without null checks. It waits for the root menu's own
    /// transition, then fades the first three labels out while m_bFreeRunActive is true and in
    /// otherwise.
    /// </summary>
    IEnumerator ToggleFreeRunMode()
    {
        GameContext gameCtx = GameSingleton.Instance.context;
        ToggleControlState( false );
        
        UIButton career = null;
        UIButton freerun = null;
        UIButton multi = null;
        UIButton back = null;
        for (int i = 0; i < m_ButtonArray.Length; i++)
        {
            if (m_ButtonArray[i].name == "Career")
            {
                career = m_ButtonArray[i];
            }
            if (m_ButtonArray[i].name == "FreeRun")
            {
                freerun = m_ButtonArray[i];
            }
            if (m_ButtonArray[i].name == "Multi")
            {
                multi = m_ButtonArray[i];
            }
            if (m_ButtonArray[i].name == "BackTitle")
            {
                back = m_ButtonArray[i];
            }
        }
        while (m_RootMenu.IsRootMenuTransitionning())
        {
            yield return null;
        }
        float fTransitionRatio = 0.0f;
        // When the context reports a free race, the fade is skipped and the labels snap straight
        // to 0 or 1 alpha below.
        if(!gameCtx.IsRaceFree)
        {
            while (fTransitionRatio < 1.0f)
            {
                fTransitionRatio = Mathf.Clamp01(fTransitionRatio + (Time.deltaTime/m_fTransitionDuration));
                float alphaValue = m_bFreeRunActive ? 1.0f - fTransitionRatio : fTransitionRatio;
                Color col;
                col = career.spriteText.Color;
                career.spriteText.SetColor(new Color(col.r, col.g, col.b, alphaValue));
                col = freerun.spriteText.Color;
                freerun.spriteText.SetColor(new Color(col.r, col.g, col.b, alphaValue));
                col = multi.spriteText.Color;
                multi.spriteText.SetColor(new Color(col.r, col.g, col.b, alphaValue));
                yield return null;
            }
        }

        Color col1 = career.spriteText.Color;
        career.spriteText.SetColor(new Color(col1.r, col1.g, col1.b, (m_bFreeRunActive ? 0 : 1) ));
        col1 = freerun.spriteText.Color;
        freerun.spriteText.SetColor(new Color(col1.r, col1.g, col1.b, (m_bFreeRunActive ? 0 : 1) ));
        col1 = multi.spriteText.Color;
        multi.spriteText.SetColor(new Color(col1.r, col1.g, col1.b, (m_bFreeRunActive ? 0 : 1) ));

        while ( m_RootMenu.IsTransitionning() )
        {
            yield return null;
        }
        if ( m_bFreeRunActive )
        {
            // In free run only BackTitle becomes usable. Every other control stays disabled from
            // the ToggleControlState(false) call at the start.
            back.SetControlState( UIButton.CONTROL_STATE.NORMAL );
            career.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            freerun.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            multi.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
        else
        {
            ToggleControlState( true );
        }
    }
    /// <summary>
    /// Works like ToggleFreeRunMode but for Host and Join, with BackSolo as the one button left
    /// usable. It does not wait for the root menu's transition before fading and has no free-race
    /// shortcut. Host, Join and BackSolo must all be present.
    /// </summary>
    public IEnumerator ToggleMultiMode()
    {
        ToggleControlState(false);

        UIButton host = null;
        UIButton join = null;
        UIButton back = null;

        for (int i = 0; i < m_ButtonArray.Length; i++)
        {
            if (m_ButtonArray[i].name == "Host")
            {
                host = m_ButtonArray[i];
            }
            if (m_ButtonArray[i].name == "Join")
            {
                join = m_ButtonArray[i];
            }
            if (m_ButtonArray[i].name == "BackSolo")
            {
                back = m_ButtonArray[i];
            }
        }
        float fTransitionRatio = 0.0f;
        while (fTransitionRatio < 1.0f)
        {
            fTransitionRatio = Mathf.Clamp01(fTransitionRatio + (Time.deltaTime / m_fTransitionDuration));
            float alphaValue = m_bMultiActive ? 1.0f - fTransitionRatio : fTransitionRatio;
            Color col;
            col = host.spriteText.Color;
            host.spriteText.SetColor(new Color(col.r, col.g, col.b, alphaValue));
            col = join.spriteText.Color;
            join.spriteText.SetColor(new Color(col.r, col.g, col.b, alphaValue));
            yield return null;
        }
        Color col1 = host.spriteText.Color;
        host.spriteText.SetColor(new Color(col1.r, col1.g, col1.b, (m_bMultiActive ? 0 : 1)));
        col1 = join.spriteText.Color;
        join.spriteText.SetColor(new Color(col1.r, col1.g, col1.b, (m_bMultiActive ? 0 : 1)));
        while (m_RootMenu.IsTransitionning())
        {
            yield return null;
        }
        if (m_bMultiActive)
        {
            back.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            host.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            join.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
        else
        {
            ToggleControlState(true);
        }
    }
    void OnBgmVolumeChange( IUIObject obj )
    {
        // The cast relies on this handler being attached only to UISlider controls, as
        // InitDelegate does for the slider named slider_bgm.
        UISlider slider = (UISlider)obj;
        GameSingleton.Instance.context.SetMusicVolume( slider.Value );
    }
    void OnSfxVolumeChange( IUIObject obj )
    {
        UISlider slider = (UISlider)obj;
        // Same as the BGM handler, but it writes the SFX volume for the slider named slider_sfx.
        GameSingleton.Instance.context.SetSfxVolume( slider.Value );
    }



    /// <summary>
    /// Lays out every active UIButton in the scene, not only this menu's. Each ScrollLeft arrow
    /// whose parent's parent's parent is not named BuyPopup is moved to x = -textWidth in its
    /// label's local space, then reparented to the label's parent. Each button with a control_text
    /// child gets a width equal to the text width plus m_fOffsetIcon, and an x offset of half
    /// m_fOffsetIcon. For example, a text width of 2.0 with the 0.5 offset gives width 2.5 and
    /// offset.x 0.25.
    /// </summary>
    public void PlaceAllMenuBar()
    {
        // FindObjectsOfType returns only active objects, so buttons that are inactive at this
        // moment are not laid out.
        UIButton[] buttons = FindObjectsOfType(typeof(UIButton)) as UIButton[];
        SpriteText control_text = null;
        float    textWidth;
        Vector3  localPos = new Vector3( 0, 0, 0);

        if ( m_bIsAlreadyPlaced )
        {
            foreach ( UIButton it in buttons )
            {
                // After an earlier pass the arrow sits beside its label, so the control_text child
                // of its parent is the label it came from. It is moved back under that label
                // before being measured again.
                if ( it.name == "ScrollLeft" && it.transform.parent.FindChild("control_text") != null 
                    && it.transform.parent.parent.parent.name != "BuyPopup" )
                {
                    control_text = it.transform.parent.FindChild("control_text").GetComponent<SpriteText>();
                    it.transform.parent = control_text.transform;
                }
            }
            m_bIsAlreadyPlaced = false;
        }

        foreach ( UIButton it in buttons )
        {
            if ( it.name == "ScrollLeft" && it.transform.parent.parent.parent.name != "BuyPopup" )
            {
                control_text = it.transform.parent.GetComponent<SpriteText>();
                if ( control_text != null )
                {
                    textWidth = control_text.GetWidth(control_text.Text);
                    localPos = it.transform.localPosition;
                    // localPosition is set while the arrow is still a child of the label, so the
                    // offset is measured in the label's space. Assigning transform.parent then
                    // keeps the arrow's world position.
                    it.transform.localPosition = new Vector3( -textWidth, localPos.y, localPos.z );
                    it.transform.parent = control_text.transform.parent;
                }
            }
            // The volume buttons keep their own width and offset.
            if ( it.transform.FindChild("control_text") != null && it.name != "BGM-Volume" && it.name != "SFX-Volume" )
            {
                SpriteText textButton = it.transform.FindChild("control_text").GetComponent<SpriteText>();
                it.width = textButton.GetWidth(textButton.Text) + m_fOffsetIcon;
                it.offset.x = m_fOffsetIcon*(0.5f);
            }
        }
        m_bIsAlreadyPlaced = true;
    }
}
