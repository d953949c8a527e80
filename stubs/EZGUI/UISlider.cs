// Stand-in for EZGUI's UISlider and its knob (UIScrollKnob), written for this game's scripts.
// Value is 0..1; setting it from code does not run the value-changed delegate (a drag does: see
// UIInput.SetSliderValue). Holding the slider holds its knob (knob state ACTIVE).
using UnityEngine;

public class UISlider : AutoSpriteControlBase, IEZInput
{
    float m_value;
    internal UIButton.CONTROL_STATE m_knobState = UIButton.CONTROL_STATE.NORMAL;
    UIScrollKnob m_knob;

    public float Value
    {
        get { return m_value; }
        set { m_value = Mathf.Clamp01(value); }
    }

    public UIScrollKnob GetKnob()
    {
        if (m_knob == null || m_knob.slider != this)
            m_knob = new UIScrollKnob(this);
        return m_knob;
    }

    internal bool TakesInput { get { return controlIsEnabled && EZCommon.Reachable(this); } }
    bool IEZInput.TakesInput { get { return TakesInput; } }

    void IEZInput.InputPress()
    {
        m_knobState = UIButton.CONTROL_STATE.ACTIVE;
    }

    void IEZInput.InputRelease()
    {
        m_knobState = UIButton.CONTROL_STATE.NORMAL;
    }

    // The knob let go after a drag to v: the value changes and the delegate runs.
    internal void DragTo(float v)
    {
        m_knobState = UIButton.CONTROL_STATE.NORMAL;
        Value = v;
        FireValueChanged();
    }
}

public class UIScrollKnob
{
    internal readonly UISlider slider;

    internal UIScrollKnob(UISlider owner)
    {
        slider = owner;
    }

    public UIButton.CONTROL_STATE controlState { get { return slider.m_knobState; } }
}
