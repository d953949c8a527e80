/*
 * Drives a horizontally sliding bottom bar that shows one set of choice buttons at a time (color,
 * sticker, upgrade or language). Setup parents the chosen set into fixed slots, parks every other
 * button under a hidden root, and calls ComputeSlideBounds, which derives the bar length and the X
 * range the bar may move in. Update then moves the bar while the left or right arrow is held and
 * clamps it to that range. OpenCloseUpgrade runs a coroutine that eases an upgrade section open or
 * shut, widening the bar and recomputing its bounds each frame. The ButtonBarManage* methods sync
 * each button with its child buttons and pass the hovered or active one to
 * DisplayCurrentSelection, which sets the captions and resizes the text zone; all of them rely on
 * values Start caches.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

public class BottomBarXSlide : MonoBehaviour
{
    public EZScreenPlacement m_LeftPlacement;
    public EZScreenPlacement m_RightPlacement;
    public UIButton m_BGTopBarLeft;
    public UIButton m_BGTopBarRight;
    public UIButton m_LeftButton;
    public UIButton m_RightButton;
    public SpriteText m_TextItemSelected;
    public SpriteText m_TextDefil;
    public SpriteText m_TextUpgradeVersionSelected;
    public PackedSprite m_psZoneText;
    public PackedSprite m_psDelimiter;
    

    /// <summary>
    /// Fixed slot transforms. Setup parents the active buttons into them in array order, so a set
    /// may not hold more buttons than there are slots, and the x of the last used slot sets the bar
    /// length.
    /// </summary>
    public Transform[] m_SlotArray;
    public UIButton[] m_ColorButtonArray;
    public UIButton[] m_StickerButtonArray;
    public UIButton[] m_UpgradeButtonArray;
    public UIButton[] m_LangButtonArray;
    /// <summary>
    /// Parent that every button is moved under, at zero local position, before Setup attaches the
    /// set for the new mode.
    /// </summary>
    public Transform m_HiddenRoot;

    /// <summary>
    /// Shifted right by the opened length only when the last upgrade button is the one being opened
    /// or closed; its starting position is cached in Start.
    /// </summary>
    public Transform m_TurboHider;

    /// <summary>
    /// Index of the upgrade whose section is open, or -1 when none is; it is only updated at the
    /// end of AnimUpgradeRoutine, never during the easing itself.
    /// </summary>
    public int m_nCurrentOpenedUpgrade = -1;
    private Vector3 m_TurboHiderDefaultPos;
    /// <summary>
    /// Extra width added by an opening or closing upgrade, eased between 0 and m_fMaxOpenedLength
    /// by Anim and added to the bar length in ComputeSlideBounds.
    /// </summary>
    float m_fCurrentOpenedLength = 0;
    float m_fBarLength;                         // Bar's length
    /// <summary>
    /// With 0.5 seconds at 60 frames per second, an open or close takes about 30 frames.
    /// </summary>
    public float m_fTransitionDuration = .5f;  // Time in seconds

    #region Dev Binary
    /// <summary>
    /// Units per second the bar moves while an arrow is held; at 300 and a 1/60 second frame, each
    /// frame moves it 5 units.
    /// </summary>
    public float m_fSlideSpeed = 300;
    /// <summary>
    /// Full width an opened upgrade adds to the bar; Anim eases the opened length toward this value
    /// or back to 0.
    /// </summary>
    float m_fMaxOpenedLength = 345;
    
    /// <summary>
    /// Both limits are written by ComputeSlideBounds: m_fMaxX is the left bound and m_fMinX is the
    /// right bound minus the bar length, so a longer bar gives a lower m_fMinX.
    /// </summary>
    float m_fMinX;                              // X limits for sliding : Depends on bar length
    float m_fMaxX;                              // X limits for sliding
    float m_fCenterX;                           // Centered X when there is no slide : Depends on bar length
    float m_fLeftBound;                         // Left bound for sliding
    float m_fRightBound;                        // Right bound for sliding

    /// <summary>
    /// Set by ComputeSlideBounds when the bar fits between the bounds; while it is true Update
    /// skips all movement and arrow state changes.
    /// </summary>
    bool m_bNoSlide = false; // Usefull to know if we need to display arrows (left + right) or not
    /// <summary>
    /// Number of buttons Setup attached; ComputeSlideBounds reads the slot at this count minus one,
    /// and Anim only shifts upgrade buttons below this index.
    /// </summary>
    int m_nVisibleButtonCount;

    /// <summary>
    /// Width of the text zone sprite at Start, used as the scale divisor so a zone of the same
    /// width keeps scale 1.
    /// </summary>
    float m_fInitialSize = 0.0f;    
    #endregion

    #region Free of thoughts ?
    /// <summary>
    /// Arrow states at the end of the previous Update, compared with the current ones to detect the
    /// first frame of a press.
    /// </summary>
    UIButton.CONTROL_STATE m_PrevLeftState;
    UIButton.CONTROL_STATE m_PrevRightState;

    /// <summary>
    /// Cached translation components of the description and item texts; setting their TextID
    /// switches which localized string those texts show.
    /// </summary>
    TranslationScript m_TSTextDefil;
    TranslationScript m_TSTextItem;

    /// <summary>
    /// Parent component that owns the per-category upgrade button arrays and the collider helper
    /// used by Anim.
    /// </summary>
    BottomBar m_bottomBar;
    GameContext m_context;
    #endregion

    #region Start : Init
    /// <summary>
    /// Caches bounds, the starting positions and sizes, and references that Setup, Update, Anim and
    /// DisplayCurrentSelection read later, so it has to run before any of them.
    /// </summary>
    void Start()
    {
        // Example: a left placement at x = -400 with a 60 wide background gives a left bound of
        // -340; the right bound mirrors this by subtracting the right background width.
        m_fLeftBound = (m_LeftPlacement.transform.localPosition.x + m_BGTopBarLeft.width);                      // Init of Bound left to slide       : position + width of the left button
        m_fRightBound = (m_RightPlacement.transform.localPosition.x - m_BGTopBarRight.width);                   // Init of Bound right to slide      : position - width of the right button
        // Kept so Anim can offset the turbo hider from a fixed origin each frame instead of adding
        // to its current position.
        m_TurboHiderDefaultPos = m_TurboHider.localPosition;
        // Taken before any resizing, since DisplayCurrentSelection divides later widths by it to
        // get the zone's x scale.
        m_fInitialSize = m_psZoneText.width;

        m_TSTextDefil = m_TextDefil.GetComponent<TranslationScript>();
        m_TSTextItem = m_TextItemSelected.GetComponent<TranslationScript>();
        m_context = GameSingleton.Instance.context;

        // The BottomBar must sit on the direct parent; Setup in Upgrade mode and Anim both
        // dereference this reference.
        m_bottomBar = transform.parent.GetComponent<BottomBar>();
    }
    #endregion

    #region Update : Handle mouvement and sliding and managing collider
    /// <summary>
    /// The left arrow moves the bar toward positive x and the right arrow toward negative x; if
    /// both report ACTIVE, the left one wins because of the else.
    /// </summary>
    void Update()        
    {
        #region First
        if (!m_bNoSlide)
        {
            float fFinalPosition = transform.localPosition.x;
            if (m_LeftButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
            {
                // On the first frame the left arrow turns ACTIVE the bar jumps an extra 100 units,
                // so a short tap still moves it visibly.
                if (m_PrevLeftState != UIButton.CONTROL_STATE.ACTIVE)
                {
                    fFinalPosition += 100.0f;
                }

                // Scaled by frame time so the speed does not depend on frame rate: at speed 300
                // and a 0.016 second frame this adds 4.8 units.
                fFinalPosition += (Time.deltaTime * m_fSlideSpeed);
            }
            else if (m_RightButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
            {
                if (m_PrevRightState != UIButton.CONTROL_STATE.ACTIVE)
                {
                    // Mirror of the left arrow's jump: the first frame of a right press moves the
                    // bar 100 units the other way.
                    fFinalPosition -= 100.0f;
                }

                fFinalPosition -= (Time.deltaTime * m_fSlideSpeed);
            }

            // Example: with limits -440 and -340, a position of -320 after a left press is pulled
            // back to -340.
            fFinalPosition = Mathf.Clamp(fFinalPosition, m_fMinX, m_fMaxX);

            // At m_fMaxX the bar already shows its left end, so the left arrow is disabled; it is
            // only set back to NORMAL when it was DISABLED, which leaves an ACTIVE or hovered
            // state untouched while the bar is elsewhere.
            if (fFinalPosition == m_fMaxX)
            {
                m_LeftButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
            else if (m_LeftButton.controlState == UIButton.CONTROL_STATE.DISABLED)
            {
                m_LeftButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }

            // At m_fMinX the right end is showing, so the right arrow is disabled the same way and
            // restored only from DISABLED.
            if (fFinalPosition == m_fMinX)
            {
                m_RightButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
            else if (m_RightButton.controlState == UIButton.CONTROL_STATE.DISABLED)
            {
                m_RightButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }

            // The bar's y and z are always reset to 0 here, so any other offset on this object is
            // lost while sliding is on.
            transform.localPosition = new Vector3(fFinalPosition, 0.0f, 0.0f);

            // Recorded after the possible SetControlState calls, so an arrow disabled at a limit
            // is stored as DISABLED and its next press counts as a new press with the extra jump.
            m_PrevLeftState = m_LeftButton.controlState;
            m_PrevRightState = m_RightButton.controlState;
        }
        #endregion
    }
    #endregion

    #region Setup : Choix Stickers Couleurs ...
    /// <summary>
    /// mode must be one of the four handled values, because the chosen array is read right after
    /// the switch. Arrow visibility here compares the summed button width with Screen.width, while
    /// the sliding itself is decided separately by ComputeSlideBounds from the slot layout.
    /// </summary>
    public void Setup(BarMode mode)
    {

        // Reset ALL buttons
        foreach (UIButton colorButton in m_ColorButtonArray)
        {
            // Every button of every set is parked first, so buttons from the previous mode never
            // stay in a slot.
            colorButton.transform.parent = m_HiddenRoot;
            colorButton.transform.localPosition = Vector3.zero;
        }
        foreach (UIButton stickerButton in m_StickerButtonArray)
        {
            stickerButton.transform.parent = m_HiddenRoot;
            stickerButton.transform.localPosition = Vector3.zero;
        }
        foreach (UIButton upgradeButton in m_UpgradeButtonArray)
        {
            upgradeButton.transform.parent = m_HiddenRoot;
            upgradeButton.transform.localPosition = Vector3.zero;
        }
        foreach (UIButton langButton in m_LangButtonArray)
        {
            langButton.transform.parent = m_HiddenRoot;
            langButton.transform.localPosition = Vector3.zero;
        }

        UIButton[] newActiveButtonArray = null;
        // Summed width of the chosen set, used only to decide whether the arrow buttons and their
        // placements are shown.
        float fSumWidth = 0;
        switch (mode)
        {
            case BarMode.Color:
                newActiveButtonArray = m_ColorButtonArray;
                for (int nSlot = 0; nSlot < m_SlotArray.Length; ++nSlot)
                {
                    // Color, Sticker and Upgrade put every slot at y 50, keeping its x and z; Lang
                    // uses y 90 instead.
                    m_SlotArray[nSlot].transform.localPosition = 
                        new Vector3(m_SlotArray[nSlot].transform.localPosition.x, 50, m_SlotArray[nSlot].transform.localPosition.z);
                }
                foreach (UIButton uib in newActiveButtonArray)
                {
                    fSumWidth += uib.width;
                }
                // Example: ten 80 wide buttons sum to 800, so on a 1024 pixel wide screen the
                // arrows and their placements are hidden and deactivated.
                if (Screen.width < fSumWidth)
                {
                    m_LeftButton.renderer.enabled = true;
                    m_RightButton.renderer.enabled = true;
                    m_LeftPlacement.gameObject.SetActiveRecursively(true);
                    m_RightPlacement.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_LeftButton.renderer.enabled = false;
                    m_RightButton.renderer.enabled = false;
                    m_LeftPlacement.gameObject.SetActiveRecursively(false);
                    m_RightPlacement.gameObject.SetActiveRecursively(false);
                }
                break;
            case BarMode.Sticker:
                newActiveButtonArray = m_StickerButtonArray;
                for (int nSlot = 0; nSlot < m_SlotArray.Length; ++nSlot)
                {
                    m_SlotArray[nSlot].transform.localPosition =
                        new Vector3(m_SlotArray[nSlot].transform.localPosition.x, 50, m_SlotArray[nSlot].transform.localPosition.z);
                }
                foreach (UIButton uib in newActiveButtonArray)
                {
                    fSumWidth += uib.width;
                }
                if (Screen.width < fSumWidth)
                {
                    m_LeftButton.renderer.enabled = true;
                    m_RightButton.renderer.enabled = true;
                    m_LeftPlacement.gameObject.SetActiveRecursively(true);
                    m_RightPlacement.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_LeftButton.renderer.enabled = false;
                    m_RightButton.renderer.enabled = false;
                    m_LeftPlacement.gameObject.SetActiveRecursively(false);
                    m_RightPlacement.gameObject.SetActiveRecursively(false);
                }
                break;
            case BarMode.Upgrade:                
                newActiveButtonArray = m_UpgradeButtonArray;
                for (int nSlot = 0; nSlot < m_SlotArray.Length; ++nSlot)
                {
                    m_SlotArray[nSlot].transform.localPosition =
                        new Vector3(m_SlotArray[nSlot].transform.localPosition.x, 50, m_SlotArray[nSlot].transform.localPosition.z);
                }                
                foreach (UIButton uib in newActiveButtonArray)
                {
                    fSumWidth += uib.width;
                }
                if (Screen.width < fSumWidth)
                {
                    m_LeftButton.renderer.enabled = true;
                    m_RightButton.renderer.enabled = true;
                    m_LeftPlacement.gameObject.SetActiveRecursively(true);
                    m_RightPlacement.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_LeftButton.renderer.enabled = false;
                    m_RightButton.renderer.enabled = false;
                    m_LeftPlacement.gameObject.SetActiveRecursively(false);
                    m_RightPlacement.gameObject.SetActiveRecursively(false);
                }
                // Marks the levels the current car already has. Each entry is a level per
                // category, 0 meaning none, and level n activates button n - 1 of that category;
                // for example [2, 0, 1, 0] activates m_AllUpgrade[0][1] and m_AllUpgrade[2][0].
                int[] aCurrentUpgrade = m_context.GetCurrentCarUpdateEquipment();
                for (int i = 0; i < aCurrentUpgrade.Length; ++i)
                {
                    int nUpgradeIdx = aCurrentUpgrade[i] - 1;
                    if (nUpgradeIdx >= 0)
                    {
                        m_bottomBar.m_AllUpgrade[i][nUpgradeIdx].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                    }                    
                }
                break;
            case BarMode.Lang:
                newActiveButtonArray = m_LangButtonArray;
                // When the manager reports fewer languages than there are buttons, a shorter array
                // is built that keeps, in button order, only buttons whose ID in the fixed list
                // matches a manager language name; the buttons must therefore follow the order of
                // that list.
                int nLangCount = lwLangManager.GetInstance().GetLanguageCount();
                if (nLangCount < newActiveButtonArray.Length)
                {
                    int nInsertedCount = 0;
                    string[] szLangIDArray = new string[] { "EN", "FR", "SP", "GE", "IT" };
                    // Sized to the manager's count, so every slot is filled only if each reported
                    // language name is one of the listed IDs.
                    UIButton[] newButtonArray = new UIButton[nLangCount];
                    for (int nAvailableIdx = 0; nAvailableIdx < newActiveButtonArray.Length; ++nAvailableIdx)
                    {
                        for (int nLanuageIdx = 0; nLanuageIdx < nLangCount; ++nLanuageIdx)
                        {
                            // The break stops at the first match, so each button is inserted at
                            // most once even if a name repeats.
                            if (lwLangManager.GetLanguageName(nLanuageIdx) == szLangIDArray[nAvailableIdx])
                            {
                                newButtonArray[nInsertedCount++] = newActiveButtonArray[nAvailableIdx];
                                break;
                            }

                        }
                    }

                    newActiveButtonArray = newButtonArray;
                }
                for (int nSlot = 0; nSlot < m_SlotArray.Length; ++nSlot)
                {
                    m_SlotArray[nSlot].transform.localPosition =
                        new Vector3(m_SlotArray[nSlot].transform.localPosition.x, 90, m_SlotArray[nSlot].transform.localPosition.z);
                }
                foreach (UIButton uib in newActiveButtonArray)
                {
                    fSumWidth += uib.width;
                }
                if (Screen.width < fSumWidth)
                {
                    m_LeftButton.renderer.enabled = true;
                    m_RightButton.renderer.enabled = true;
                    m_LeftPlacement.gameObject.SetActiveRecursively(true);
                    m_RightPlacement.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_LeftButton.renderer.enabled = false;
                    m_RightButton.renderer.enabled = false;
                    m_LeftPlacement.gameObject.SetActiveRecursively(false);
                    m_RightPlacement.gameObject.SetActiveRecursively(false);
                }
                break;
        }

        #region Attach buttons
        // The slot array needs at least as many entries as the chosen set has buttons, since each
        // button goes into the slot with the same index.
        m_nVisibleButtonCount = newActiveButtonArray.Length;
        for (int nSlot = 0; nSlot < m_nVisibleButtonCount; ++nSlot)
        {
            newActiveButtonArray[nSlot].transform.parent = m_SlotArray[nSlot];
            newActiveButtonArray[nSlot].transform.localPosition = Vector3.zero;
        }
        #endregion
        // Requires a non-empty set; the first button's width stands in for every button when the
        // bar length is derived.
        ComputeSlideBounds(newActiveButtonArray[0].width);
    }
    #endregion

    #region Open + Close Upgrade : Called by all upgrade items when being clicked (so we need to pass the index in it)
    /// <summary>
    /// Clicks that arrive while an open or close animation runs are dropped, not queued.
    /// </summary>
    public void OpenCloseUpgrade(int nUpgradeIdx)
    {
        if (!m_bCurrentlyAnimating)
        {
            StartCoroutine(AnimUpgradeRoutine(nUpgradeIdx));
        }
    }

    /// <summary>
    /// True for the whole of AnimUpgradeRoutine, including its final extra frame, and read only by
    /// OpenCloseUpgrade.
    /// </summary>
    private bool m_bCurrentlyAnimating = false;
    /// <summary>
    /// Closes any open section first, then opens the clicked one unless it is the one just closed,
    /// so clicking an open upgrade toggles it shut. Example: with 1 open, clicking 1 closes it and
    /// ends at -1; clicking 2 closes 1, opens 2 and ends at 2.
    /// </summary>
    IEnumerator AnimUpgradeRoutine(int nIdx)
    {
        m_bCurrentlyAnimating = true;
        if (m_nCurrentOpenedUpgrade != -1)
        {
            yield return StartCoroutine(Anim(m_nCurrentOpenedUpgrade, false));
        }
        if (m_nCurrentOpenedUpgrade != nIdx)
        {
            yield return StartCoroutine(Anim(nIdx, true));
        }
        // The new index is derived from the final length, not from which branch ran: a close ends
        // at 0 and gives -1, an open ends at m_fMaxOpenedLength and records nIdx.
        if (m_fCurrentOpenedLength == 0.0f)
        {
            m_nCurrentOpenedUpgrade = -1;
        }
        else
        {
            m_nCurrentOpenedUpgrade = nIdx;
        }        
        // One more frame passes before the guard is cleared, so a click in the same frame as the
        // end is still ignored.
        yield return null;
        m_bCurrentlyAnimating = false;
    }

    /// <summary>
    /// Eases the opened length between 0 and m_fMaxOpenedLength over m_fTransitionDuration; each
    /// frame it shifts what follows the section, updates the clicked button's state and captions,
    /// and recomputes the bounds.
    /// </summary>
    IEnumerator Anim(int nIdx, bool bOpen)
    {
        float fStartX = 0.0f;
        float fEndX = 0.0f;
        if (bOpen)
        {
            fEndX = m_fMaxOpenedLength;
        }
        else
        {
            fStartX = m_fMaxOpenedLength;
        }

        int nButtonCount = m_UpgradeButtonArray.Length;
        float fTransitionRatio = 0.0f;
        m_bottomBar.DisabledColliderChildren(m_bottomBar.m_AllUpgrade, nIdx, 3);
        while (fTransitionRatio < 1.0f)
        {
            // Advances by frame time over duration and is clamped, so the last frame lands exactly
            // on 1 and ends the loop; a duration of 0 gives an infinite step that clamps to 1,
            // finishing in one frame.
            fTransitionRatio = Mathf.Clamp01(fTransitionRatio + Time.deltaTime / m_fTransitionDuration);
            // Cosine ease from 0 to 1, slow at both ends: at ratio 0.25 the parameter is about
            // 0.146, so an opening section is about 50 units of 345 wide.
            float fLerpParam = 0.5f - Mathf.Cos(fTransitionRatio * Mathf.PI) * 0.5f;
            m_fCurrentOpenedLength = Mathf.Lerp(fStartX, fEndX, fLerpParam);
            // For any button but the last, every later visible upgrade button is placed at x =
            // opened length inside its own slot, pushing them right; for the last button the turbo
            // hider moves instead.
            if (nIdx < nButtonCount - 1)
            {
                for (int i = nIdx + 1; i < m_nVisibleButtonCount; ++i)
                {
                    m_UpgradeButtonArray[i].transform.localPosition = new Vector3(m_fCurrentOpenedLength, 0.0f, 0.0f);
                }
            }
            else
            {
                m_TurboHider.localPosition = m_TurboHiderDefaultPos + new Vector3(m_fCurrentOpenedLength, 0.0f, 0.0f);
            }

            if (bOpen)
            {
                // Set on every frame of the easing, so the clicked button reads ACTIVE while
                // opening and NORMAL while closing.
                m_UpgradeButtonArray[nIdx].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
            }
            else
            {
                m_UpgradeButtonArray[nIdx].SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
            // Refreshes captions each frame using the upgrade mode, so the version text follows
            // the clicked category.
            DisplayCurrentSelection(m_UpgradeButtonArray[nIdx], nIdx, BarMode.Upgrade);
            // Needed each frame because the bar length includes the opened length; since
            // ComputeSlideBounds also repositions the bar, it stays at its leftmost or centered
            // position throughout the animation.
            ComputeSlideBounds(m_UpgradeButtonArray[0].width);
            yield return null;
        }
    }
    #endregion

    #region Bound and X slidding values
    /// <summary>
    /// Example: last slot at x 700, button width 80 and nothing open give length 780; with bounds
    /// -340 and 340, m_fMaxX is -340, m_fMinX is -440 and m_fCenterX is -390. A length of 600 would
    /// give m_fMinX -260, which is not below -340, so the bar would be centered at -300 instead.
    /// </summary>
    public void ComputeSlideBounds(float fButtonWidth)
    {
        m_fBarLength = m_SlotArray[m_nVisibleButtonCount - 1].localPosition.x + fButtonWidth + m_fCurrentOpenedLength;
        m_fMaxX = m_fLeftBound;
        m_fMinX = m_fRightBound - m_fBarLength;
        m_fCenterX = (m_fLeftBound + m_fRightBound) * 0.5f - m_fBarLength * 0.5f;

        // Equal limits also count as no slide, since the bar then has no room to move.
        m_bNoSlide = m_fMinX >= m_fMaxX;        
        if (m_bNoSlide)
        {
            // When the bar fits, it is centered between the bounds and both arrows are disabled.
            transform.localPosition = new Vector3(m_fCenterX, 0.0f, 0.0f);
            m_LeftButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            m_RightButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
        else
        {
            // Every call resets the bar to its left end with only the right arrow usable, so any
            // scrolling done before the call is discarded.
            transform.localPosition = new Vector3(m_fMaxX, 0.0f, 0.0f);
            m_LeftButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            m_RightButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
    }
    #endregion

    #region DisplayCurrentSelection
    /// <summary>
    /// Fills the item caption, the version text and the description from the button name, then
    /// resizes the text zone and moves the delimiter to its right edge; later calls overwrite what
    /// earlier ones set.
    /// </summary>
    public void DisplayCurrentSelection(UIButton button, int nIdx, BarMode nBarMode)
    {
        #region Secret helper
        int nUpgradeDescIdx = -1;
        float fTextMargin = 10.0f;
        GameContext context = GameSingleton.Instance.context;
        // The pattern is anchored at the start and has a capture group, so Regex.Split also
        // returns the captured prefix: "UpgrTurbo" becomes "", "Upgr", "Turbo". The comparisons
        // below are case sensitive, so only the prefixes written exactly as Upgr, Sticker, Lang or
        // Color reach their branches.
        string szPattern = @"^(Upgr|Sticker|Lang|Color)*";
        Regex rx = new Regex(szPattern, RegexOptions.IgnoreCase);
        string[] szSplitElement = null;
        if (button != null)
            szSplitElement = rx.Split(button.name);
        else
        {
            // A null button is given two empty parts so it takes the no-selection branch below.
            szSplitElement = new string[2];
            szSplitElement[0] = string.Empty;
            szSplitElement[1] = string.Empty;
        }
        #endregion

        // Reset on each call; the branches below overwrite it when they know the item.
        m_TSTextItem.TextID = "str_none";


        // No selection: item and version are cleared and the description shows the title for the
        // bar mode, or nothing for BarMode.None.
        if (szSplitElement[1] == string.Empty)
        {

            m_TextItemSelected.Text = string.Empty;
            m_TextUpgradeVersionSelected.Text = string.Empty;

            if (nBarMode == BarMode.Sticker)
            {
                m_TextDefil.GetComponent<TranslationScript>().TextID = "str_menu_stick";
            }
            else if (nBarMode == BarMode.Lang)
            {
                m_TextDefil.GetComponent<TranslationScript>().TextID = "str_menu_lang";
            }
            else if (nBarMode == BarMode.Upgrade)
            {
                m_TextDefil.GetComponent<TranslationScript>().TextID = "str_menu_upgr";
            }
            else if (nBarMode == BarMode.Color)
            {
                m_TextDefil.GetComponent<TranslationScript>().TextID = "str_menu_paint";
            }
            else if (nBarMode == BarMode.None)
            {
                m_TextDefil.Text = string.Empty;
            }
            // With both texts empty the zone is just the 10 unit margin. Scale is width over the
            // initial width: a 110 wide zone with an initial 200 gives x scale 0.55, and the
            // delimiter sits at the zone's x plus that width.
            m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
            m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
            m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
        }
        
        else if (szSplitElement[1] == "Upgr")
        {
            // Overwritten at once by the key built from the lower-cased suffix, so "UpgrTurbo"
            // gives "str_menu_turbo".
            m_TSTextItem.TextID = "str_menu_upgr";
            m_TSTextItem.TextID = "str_menu_" + szSplitElement[2].ToLower();

            int[] aCurrentUpgrade = context.GetCurrentCarUpdateEquipment();
            // The version text is placed right after the item text plus one margin.
            m_TextUpgradeVersionSelected.transform.position = new Vector3(m_TextItemSelected.transform.position.x + m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin, m_TextUpgradeVersionSelected.transform.position.y, m_TextUpgradeVersionSelected.transform.position.z);
            // nIdx must be a valid category index here. A level of 0 shows no version, while level
            // 2 shows "v2".
            if (aCurrentUpgrade[nIdx] == 0)
            {
                m_TextUpgradeVersionSelected.Text = string.Empty;
            }
            else
            {
                m_TextUpgradeVersionSelected.Text = "v" + aCurrentUpgrade[nIdx];
            }

            // Two margins are used here, one on each side of the version text.
            m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin * 2.0f + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
            m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
            m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);


            // Maps the suffix to a description index, so "Spoiler" gives "str_menu_DUpgr2"; any
            // other suffix keeps -1 and builds "str_menu_DUpgr-1".
            if (szSplitElement[2] == "BullBar")
                nUpgradeDescIdx = 0;
            else if (szSplitElement[2] == "Rims")
                nUpgradeDescIdx = 1;
            else if (szSplitElement[2] == "Spoiler")
                nUpgradeDescIdx = 2;
            else if (szSplitElement[2] == "Turbo")
                nUpgradeDescIdx = 3;

            m_TSTextDefil.TextID = "str_menu_DUpgr" + nUpgradeDescIdx;

        }
        else // don't show version on Color, Sticker and lang
        {
            // Color, Sticker and Lang never show a version.
            m_TextUpgradeVersionSelected.Text = string.Empty;
            if (szSplitElement[1] == "Sticker")
            {
                m_TSTextDefil.TextID = "str_menu_stick";
                // The suffix is lower-cased for stickers, so a suffix "Star" gives
                // "str_menu_star".
                m_TSTextItem.TextID = "str_menu_" + szSplitElement[2].ToLower();
                m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
                m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
                m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
            }
            else if (szSplitElement[1] == "Lang")
            {
                // Only the five listed suffixes are handled, and the key keeps their case, so
                // "LangFR" gives "str_menu_FR"; any other suffix leaves the item at "str_none" and
                // the zone as it was.
                m_TextDefil.GetComponent<TranslationScript>().TextID = "str_menu_lang";

                if (szSplitElement[2] == "EN")
                {
                    m_TextUpgradeVersionSelected.Text = string.Empty;
                    m_TSTextItem.TextID = "str_menu_" + szSplitElement[2];
                    m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
                    m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
                    m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
                }
                else if (szSplitElement[2] == "FR")
                {
                    m_TextUpgradeVersionSelected.Text = string.Empty;
                    m_TSTextItem.TextID = "str_menu_" + szSplitElement[2];
                    m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
                    m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
                    m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
                }
                else if (szSplitElement[2] == "GE")
                {
                    m_TextUpgradeVersionSelected.Text = string.Empty;
                    m_TSTextItem.TextID = "str_menu_" + szSplitElement[2];
                    m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
                    m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
                    m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
                }
                else if (szSplitElement[2] == "IT")
                {
                    m_TextUpgradeVersionSelected.Text = string.Empty;
                    m_TSTextItem.TextID = "str_menu_" + szSplitElement[2];
                    m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
                    m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
                    m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
                }
                else if (szSplitElement[2] == "SP")
                {
                    m_TextUpgradeVersionSelected.Text = string.Empty;
                    m_TSTextItem.TextID = "str_menu_" + szSplitElement[2];
                    m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
                    m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
                    m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
                }
            }

            else if (szSplitElement[1] == "Color")
            {
                // Colors set the item text directly instead of through translation, joining prefix
                // and suffix with a space, so "ColorRed" shows "Color Red".
                m_TextItemSelected.Text = szSplitElement[1].ToString() + " " + szSplitElement[2].ToString();
                m_TextUpgradeVersionSelected.Text = string.Empty;
                m_TSTextDefil.TextID = "str_menu_paint";
                m_psZoneText.width = m_TextItemSelected.GetWidth(m_TextItemSelected.Text) + fTextMargin + m_TextUpgradeVersionSelected.GetWidth(m_TextUpgradeVersionSelected.Text);
                m_psZoneText.transform.localScale = new Vector3(m_psZoneText.width / m_fInitialSize, m_psZoneText.transform.localScale.y, m_psZoneText.transform.localScale.z);
                m_psDelimiter.transform.position = new Vector3(m_psZoneText.transform.position.x + m_psZoneText.width, m_psZoneText.transform.position.y, m_psZoneText.transform.position.z);
            }
        }


    }
    #endregion

    #region Managing the Lang Buttons ... Pure rewrite of the manageBarButtons
    //Used in the LangBar
    public void ButtonBarManageLang(UIButton[] butArray, BarMode mode)
    {

        if (butArray != null)
        {
            int iLength = butArray.Length;
            for (int i = 0; i < iLength; i++)
            {
                // Looked up by name on every call, for every button in the array.
                UIButton blButInvis = butArray[i].transform.FindChild("InvisibleButton").GetComponent<UIButton>();
                if (blButInvis.controlState == UIButton.CONTROL_STATE.OVER)
                {
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.OVER);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        // An ACTIVE button keeps its state while hovered, so the selection
                        // survives the cursor passing over it.
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.ACTIVE)
                {
                    // Any other ACTIVE button is reset to NORMAL before this one becomes ACTIVE,
                    // so at most one stays selected; a button that is already ACTIVE is left as
                    // is.
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL || butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        foreach (UIButton tempbut in butArray)
                        {
                            if (tempbut.controlState == UIButton.CONTROL_STATE.ACTIVE)
                            {
                                tempbut.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                            }
                        }
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.NORMAL)
                {
                    // When the invisible child is NORMAL, hover on the button is dropped while
                    // ACTIVE is kept, and the marker is hidden in both cases.
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
                    }
                    butArray[i].transform.FindChild("ItemSelected").gameObject.active = false;
                }

                // A hovered button describes itself. An ACTIVE one defers to the first hovered
                // button in the array, if any. Otherwise the scan below picks the first hovered
                // button or, failing that, the last ACTIVE one, and with neither the captions are
                // cleared.
                if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                {
                    DisplayCurrentSelection(butArray[i], i, mode);
                }
                else if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                {
                    UIButton overButton = null;
                    bool bHasOverButton = false;
                    int iCurrentIdx = 0;
                    int iActiveIdx = 0;
                    foreach (UIButton tempButton in butArray)
                    {
                        if (tempButton.controlState == UIButton.CONTROL_STATE.OVER)
                        {
                            overButton = tempButton;
                            bHasOverButton = true;
                            iActiveIdx = iCurrentIdx;
                            break;
                        }
                        ++iCurrentIdx;
                    }

                    if (bHasOverButton)
                    {
                        DisplayCurrentSelection(overButton, iActiveIdx, mode);
                    }
                    else
                    {
                        DisplayCurrentSelection(butArray[i], i, mode);
                    }
                }
                else
                {
                    UIButton curButton = null;
                    bool bHasCurButton = false;
                    int iCurrentIdx = 0;
                    int iCurButtonIdx = 0;
                    foreach (UIButton tempButton in butArray)
                    {
                        if (tempButton.controlState == UIButton.CONTROL_STATE.OVER)
                        {
                            curButton = tempButton;
                            bHasCurButton = true;
                            iCurButtonIdx = iCurrentIdx;
                            break;
                        }
                        else if (tempButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
                        {
                            curButton = tempButton;
                            bHasCurButton = true;
                            iCurButtonIdx = iCurrentIdx;
                        }
                        ++iCurrentIdx;
                    }
                    if (bHasCurButton)
                    {
                        DisplayCurrentSelection(curButton, iCurButtonIdx, mode);
                    }
                    else
                    {
                        DisplayCurrentSelection(null, -1, mode);
                    }

                }
            }
        }

    }
    #endregion

    #region Managing the Color Buttons ... Pure rewrite of the manageBarButtons
    /// <summary>
    /// Same flow as the language bar, except that pressing also shows the "ItemSelected" marker on
    /// the button that becomes ACTIVE.
    /// </summary>
    public void ButtonBarManageColor(UIButton[] butArray, BarMode mode)
    {

        if (butArray != null)
        {
            int iLength = butArray.Length;
            for (int i = 0; i < iLength; i++)
            {
                // Each color button needs "InvisibleButton" and "ItemSelected" children, looked up
                // by name on every call.
                UIButton blButInvis = butArray[i].transform.FindChild("InvisibleButton").GetComponent<UIButton>();

                if (blButInvis.controlState == UIButton.CONTROL_STATE.OVER)
                {

                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.OVER);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.ACTIVE)
                {
                    // Deselects every other ACTIVE button first, so only one color stays selected
                    // at a time.
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL || butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        foreach (UIButton tempbut in butArray)
                        {
                            if (tempbut.controlState == UIButton.CONTROL_STATE.ACTIVE)
                            {
                                tempbut.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                            }
                        }
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.NORMAL)
                {
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
                    }
                    butArray[i].transform.FindChild("ItemSelected").gameObject.active = false;
                }

                // Hover takes precedence over selection for the captions: an ACTIVE button defers
                // to the first hovered button in the array.
                if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                {
                    DisplayCurrentSelection(butArray[i], i, mode);
                }
                else if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                {


                    UIButton overButton = null;
                    bool bHasOverButton = false;
                    int iCurrentIdx = 0;
                    int iActiveIdx = 0;
                    foreach (UIButton tempButton in butArray)
                    {
                        if (tempButton.controlState == UIButton.CONTROL_STATE.OVER)
                        {
                            overButton = tempButton;
                            bHasOverButton = true;
                            iActiveIdx = iCurrentIdx;
                            break;
                        }
                        ++iCurrentIdx;
                    }

                    if (bHasOverButton)
                    {
                        DisplayCurrentSelection(overButton, iActiveIdx, mode);
                    }
                    else
                    {
                        DisplayCurrentSelection(butArray[i], i, mode);
                    }

                }
                else
                {
                    UIButton curButton = null;
                    bool bHasCurButton = false;
                    int iCurrentIdx = 0;
                    int iCurButtonIdx = 0;
                    // The first hovered button ends the scan, while an ACTIVE one is only
                    // recorded, so with no hover the last ACTIVE button in the array is described.
                    foreach (UIButton tempButton in butArray)
                    {
                        if (tempButton.controlState == UIButton.CONTROL_STATE.OVER)
                        {
                            curButton = tempButton;
                            bHasCurButton = true;
                            iCurButtonIdx = iCurrentIdx;
                            break;
                        }
                        else if (tempButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
                        {
                            curButton = tempButton;
                            bHasCurButton = true;
                            iCurButtonIdx = iCurrentIdx;
                        }
                        ++iCurrentIdx;
                    }
                    if (bHasCurButton)
                    {
                        DisplayCurrentSelection(curButton, iCurButtonIdx, mode);
                    }
                    else
                    {
                        DisplayCurrentSelection(null, -1, mode);
                    }

                }

            }
        }
    }
    #endregion

    #region Managing the Sticker Buttons ... Pure rewrite of the manageBarButtons
    //Used in the StickerBar
    public void ButtonBarManageStickers(UIButton[] butArray, BarMode mode, int nCurrentCar = 0)
    {

        if (butArray != null)
        {
            int iLength = butArray.Length;
            for (int i = 0; i < iLength; i++)
            {
                //Two buttons here, the lock dollar, the invisible button to select the stickers
                UIButton blButInvis = butArray[i].transform.FindChild("InvisibleButton").GetComponent<UIButton>();
                UIButton lockButtDollar = butArray[i].transform.FindChild("Dollar").GetComponent<UIButton>();


                //If cannot be unlocked yet, enable the dollar collider and display the price, else clear it
                if (butArray[i].controlState == UIButton.CONTROL_STATE.DISABLED)
                {
                    butArray[i].transform.Find("Dollar").collider.enabled = true;
                    // The price comes from the table for nCurrentCar at the button's own index, so
                    // sticker buttons must follow the order of StickerPrices; nCurrentCar defaults
                    // to 0.
                    butArray[i].GetComponent<LockDollar>().m_spTextDollar.Text = "$" + AssetHolder.get().Car_Custom.carPrices[nCurrentCar].StickerPrices[i].ToString();
                }
                else //if unlocked, clear the price and disable the dollar collider
                {
                    butArray[i].GetComponent<LockDollar>().m_spTextDollar.Text = string.Empty;
                    lockButtDollar.collider.enabled = false;
                }

                // Whenever the dollar is NORMAL and the invisible child's object is active, the
                // marker is hidden and the captions cleared first; later steps in the same pass
                // can show them again.
                if (lockButtDollar.controlState == UIButton.CONTROL_STATE.NORMAL && blButInvis.gameObject.active)
                {
                    butArray[i].transform.FindChild("ItemSelected").gameObject.active = false;
                    DisplayCurrentSelection(null, -1, mode);
                }

                if (blButInvis.controlState == UIButton.CONTROL_STATE.OVER || lockButtDollar.controlState == UIButton.CONTROL_STATE.OVER)
                {
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.OVER);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        DisplayCurrentSelection(butArray[i], i, mode);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.DISABLED)
                    {
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.ACTIVE)
                {
                    // Deselects every other ACTIVE sticker before making this one ACTIVE; a
                    // locked, DISABLED sticker is not selected by a press.
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL || butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        foreach (UIButton tempbut in butArray)
                        {
                            if (tempbut.controlState == UIButton.CONTROL_STATE.ACTIVE)
                            {
                                tempbut.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                            }
                        }
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.NORMAL)
                {
                    // Only hover is dropped here; ACTIVE and DISABLED states are kept, and the
                    // marker is hidden.
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
                    }

                    butArray[i].transform.FindChild("ItemSelected").gameObject.active = false;
                }

                if (blButInvis.controlState == UIButton.CONTROL_STATE.OVER || lockButtDollar.controlState == UIButton.CONTROL_STATE.OVER) // je ne gere pas plus les autres etats car deja pris en charge plus haut
                { // on affiche le message que si le curseur est sur un element
                    DisplayCurrentSelection(butArray[i], i, mode);
                }
                else// quand la sélection bouge et qu'on sort de l'état OVER sur un élément, on va checker l'élément les buttons qui sont en état over on en passe un en param
                {

                    // Picks the first hovered button or the first locked button whose dollar is
                    // hovered, otherwise the last ACTIVE one, otherwise clears the captions.
                    UIButton overButton = null;
                    bool bHasOverButton = false;
                    int iCurrentIdx = 0;
                    int iActiveIdx = 0;
                    foreach (UIButton tempButton in butArray)
                    {
                        if (tempButton.controlState == UIButton.CONTROL_STATE.OVER)
                        {
                            overButton = tempButton;
                            bHasOverButton = true;
                            iActiveIdx = iCurrentIdx;
                            break;
                        }
                        else if (tempButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
                        {
                            overButton = tempButton; //ne peut pas être a la fois over et active
                            bHasOverButton = true;
                            iActiveIdx = iCurrentIdx;
                        }
                        else if (tempButton.controlState == UIButton.CONTROL_STATE.DISABLED && tempButton.transform.FindChild("Dollar").GetComponent<UIButton>().controlState == UIButton.CONTROL_STATE.OVER)
                        {
                            overButton = tempButton;
                            bHasOverButton = true;
                            iActiveIdx = iCurrentIdx;
                            break;
                        }
                        ++iCurrentIdx;
                    }

                    if (bHasOverButton)
                    {
                        DisplayCurrentSelection(overButton, iActiveIdx, mode);
                    }
                    else
                    {
                        DisplayCurrentSelection(null, -1, mode);
                    }
                }
            }
        }
    }
    #endregion

    #region Managing the Upgrade Buttons ... Pure rewrite of the manageBarButtons
    //Used in the UpgradeBar
    public void ButtonBarManageUpgrade(UIButton[] butArray, int nCurrentIdx, BarMode mode, int nCurrentCar = 0)
    {

        if (butArray != null)
        {
            int iLength = butArray.Length;
            for (int i = 0; i < iLength; i++)
            {
                //Two buttons here, the lock dollar, the invisible button to select the upgrades
                UIButton blButInvis = butArray[i].transform.FindChild("InvisibleButton").GetComponent<UIButton>();
                // Hovering or pressing the dollar child counts the same as the invisible child
                // throughout this method.
                UIButton lockButtDollar = butArray[i].transform.FindChild("Dollar").GetComponent<UIButton>();

                // The price is shown only for levels the context reports as unlockable and not
                // bought yet, read from UpgradePrices[nCurrentIdx][i].
                if (m_context.IsUpgradeUnlockable(m_context.selectedCar, nCurrentIdx, i + 1) && m_context.IsUpgradeUnlocked(m_context.selectedCar, nCurrentIdx, i + 1) == 0)
                {
                    //If it can be unlocked, display the price
                    butArray[i].GetComponent<LockDollar>().m_spTextDollar.Text = "$" + AssetHolder.get().Car_Custom.carPrices[nCurrentCar].UpgradePrices[nCurrentIdx][i].ToString();

                }
                else //else clear the price
                {
                    // Levels that cannot be unlocked yet, or are already owned, show no price.
                    butArray[i].GetComponent<LockDollar>().m_spTextDollar.Text = string.Empty;
                }

                if (blButInvis.controlState == UIButton.CONTROL_STATE.OVER || lockButtDollar.controlState == UIButton.CONTROL_STATE.OVER)
                {
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.OVER);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.OVER);
                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.DISABLED)
                    {


                        butArray[i].transform.FindChild("ItemSelected").gameObject.active = true;
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.ACTIVE || lockButtDollar.controlState == UIButton.CONTROL_STATE.ACTIVE)
                {
                    // A press stays NORMAL when the level is not unlocked (IsUpgradeUnlocked
                    // returns 0), is not unlockable, or costs more than the player's cash; for
                    // example a price of 500 with 300 cash. Otherwise this becomes the only ACTIVE
                    // level.
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.NORMAL || butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        // The cash check reads prices for m_context.selectedCar, while the price
                        // shown above uses nCurrentCar.
                        if (m_context.IsUpgradeUnlocked(m_context.selectedCar, nCurrentIdx, i + 1) == 0 || !m_context.IsUpgradeUnlockable(m_context.selectedCar, nCurrentIdx, i + 1) || AssetHolder.get().Car_Custom.carPrices[m_context.selectedCar].UpgradePrices[nCurrentIdx][i] > m_context.GetPlayerCash())
                        {
                            butArray[i].SetControlState(UIButton.CONTROL_STATE.NORMAL); //if try to unlock a button that can't be unlocked
                        }
                        else
                        {
                            // Every other ACTIVE level is reset to NORMAL first, so only one level
                            // of the category stays selected.
                            foreach (UIButton tempbut in butArray)
                            {
                                if (tempbut.controlState == UIButton.CONTROL_STATE.ACTIVE)
                                {
                                    tempbut.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                                }
                            }

                            butArray[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                        }
                    }
                    else if (butArray[i].controlState == UIButton.CONTROL_STATE.DISABLED)
                    {
                        // A DISABLED level keeps its state when pressed.
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
                    }
                }
                else if (blButInvis.controlState == UIButton.CONTROL_STATE.NORMAL || lockButtDollar.controlState == UIButton.CONTROL_STATE.NORMAL)
                {
                    if (butArray[i].controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        butArray[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
                    }
                    butArray[i].transform.FindChild("ItemSelected").gameObject.active = false;
                }
            }
        }
    }
    #endregion
}
