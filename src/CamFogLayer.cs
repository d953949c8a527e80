/*
 * Turns scene fog on or off for this camera's render alone, by swapping RenderSettings.fog before
 * rendering and restoring the earlier value afterward.
 */
using UnityEngine;

public class CamFogLayer : MonoBehaviour
{
    public bool m_bEnabled;
    private bool m_bOldState;

    private void OnPostRender()
    {
        RenderSettings.fog = this.m_bOldState;
    }

    private void OnPreRender()
    {
        this.m_bOldState = RenderSettings.fog;
        RenderSettings.fog = this.m_bEnabled;
    }
}
