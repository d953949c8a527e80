// Stand-in for EZGUI's UIButton, written for this game's scripts.
// States as input moves them (driven by UIInput): press -> ACTIVE; release over it (a tap) -> NORMAL,
// then the value-changed delegate and methodToInvoke run. DISABLED ignores input. SetControlState
// holds until the next input.
using UnityEngine;

public class UIButton : AutoSpriteControlBase, IEZInput
{
    public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

    public Vector2 offset;
    // Run on a tap, as EZGUI does for a script and method named in the scene.
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";

    CONTROL_STATE m_state = CONTROL_STATE.NORMAL;

    protected override void Awake()
    {
        base.Awake();
        if (GetComponent<Collider>() == null)
            gameObject.AddComponent<BoxCollider>();
    }

    public CONTROL_STATE controlState { get { return m_state; } }

    public void SetControlState(CONTROL_STATE s)
    {
        m_state = s;
    }

    bool IEZInput.TakesInput
    {
        get { return controlIsEnabled && m_state != CONTROL_STATE.DISABLED && EZCommon.Reachable(this); }
    }

    void IEZInput.InputPress()
    {
        m_state = CONTROL_STATE.ACTIVE;
    }

    void IEZInput.InputRelease()
    {
        m_state = CONTROL_STATE.NORMAL;
        FireValueChanged();
        EZCommon.InvokeMethod(scriptWithMethodToInvoke, methodToInvoke);
    }
}
