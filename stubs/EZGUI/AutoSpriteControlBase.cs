// Stand-in for EZGUI's AutoSpriteControlBase (the base of UIButton and UISlider), written for this game's scripts.
using UnityEngine;

public abstract class AutoSpriteControlBase : SpriteRoot, IUIObject
{
    public object data;
    public bool controlIsEnabled = true;
    protected EZValueChangedDelegate changeDelegate;

    // Replaces the value-changed delegate; null clears it.
    public void SetValueChangedDelegate(EZValueChangedDelegate del)
    {
        changeDelegate = del;
    }

    protected void FireValueChanged()
    {
        if (changeDelegate != null)
            changeDelegate(this);
    }

    // The control's label: a child "control_text", else the first SpriteText on the object or below it.
    public SpriteText spriteText
    {
        get
        {
            Transform t = transform.Find("control_text");
            SpriteText st = t != null ? t.GetComponent<SpriteText>() : null;
            return st != null ? st : GetComponentInChildren<SpriteText>();
        }
    }

    // The label's text; setting it on a control without a label adds a "control_text" child.
    public string Text
    {
        get
        {
            SpriteText st = spriteText;
            return st != null ? st.Text : "";
        }
        set
        {
            SpriteText st = spriteText;
            if (st == null)
            {
                GameObject go = new GameObject("control_text");
                go.layer = gameObject.layer;
                go.transform.parent = transform;
                go.transform.localPosition = Vector3.zero;
                st = go.AddComponent<SpriteText>();
            }
            st.Text = value;
        }
    }
}
