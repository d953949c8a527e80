// Stand-in for EZGUI's UIButton3D (a button on a 3D object, here the menu car), written for this game's scripts.
// Same state machine as UIButton; a tap runs the value-changed delegate and methodToInvoke.
using UnityEngine;

public class UIButton3D : MonoBehaviour, IUIObject, IEZInput
{
    public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";

    CONTROL_STATE m_state = CONTROL_STATE.NORMAL;
    EZValueChangedDelegate m_changeDelegate;

    public CONTROL_STATE controlState { get { return m_state; } }

    bool IEZInput.TakesInput
    {
        get { return m_state != CONTROL_STATE.DISABLED && EZCommon.Reachable(this); }
    }

    void IEZInput.InputPress()
    {
        m_state = CONTROL_STATE.ACTIVE;
    }

    void IEZInput.InputRelease()
    {
        m_state = CONTROL_STATE.NORMAL;
        if (m_changeDelegate != null)
            m_changeDelegate(this);
        EZCommon.InvokeMethod(scriptWithMethodToInvoke, methodToInvoke);
    }
}
