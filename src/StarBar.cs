/*
 * Shows the player's stars as "collected/total" on a text sprite; Show rewrites it from the game
 * context and ends after one frame, and RootMenu runs it from ToggleShowBars and
 * UpdateStarCountBar.
 */
using UnityEngine;
using System.Collections;

public class StarBar : MonoBehaviour
{
    public UIButton     m_Trunk;
    public UIButton     m_Plug;
    public Transform    m_StarIconTransform;
    public SpriteText   m_Text;

    public bool m_bIsTransitionning = false;
    public bool m_bIsHidden = false;

    public float m_fTransitionDuration = 0.2f;

    void Awake()
    {
        float t = m_fTransitionDuration;
        m_fTransitionDuration = 0;
        m_fTransitionDuration = t;
    }

    public IEnumerator Show()
    {
        string starText = GameSingleton.Instance.context.GetPlayerStarCount() + "/" +
        GameSingleton.Instance.context.GetTotalStarCount();

        m_Text.Text = starText;

        yield return null;
    }
}
