// Stand-in only (no EZGUI counterpart): the pointer input that EZGUI's UIManager would read,
// driven by the host and the tests. One gesture at a time, in call order:
// - Tap(go): the control is pressed (ACTIVE) for one frame; at the end of that frame it is released
//   over itself (a tap): state NORMAL, then its value-changed delegate and methodToInvoke run.
// - Hold(go): pressed from the next frame on, until Release().
// - Release(): at the end of the next frame the held control is released (a tap, as above).
// - SetSliderValue(go, v): the slider's knob is held for one frame, then let go at v (delegate runs).
// A gesture starts at once when none is running, else at the end of the frame that ends the one
// before it. A control that is inactive, DISABLED, disabled, on "Ignore Raycast" or whose collider
// is off ignores the press and the release.
using System.Collections.Generic;
using UnityEngine;

public static class UIInput
{
    enum Kind { Tap, Hold, Release, Slide }

    class Gesture
    {
        public Kind kind;
        public IEZInput target;
        public float value;
        public bool pressed;
    }

    static readonly Queue<Gesture> s_queue = new Queue<Gesture>();
    static Gesture s_current;
    static IEZInput s_held;
    static UIInputPump s_pump;

    // The control UIInput would drive on this object (UIButton/UIActionBtn, UIButton3D, UISlider), or null.
    public static Component FindControl(GameObject go)
    {
        if (go == null)
            return null;
        Component c = go.GetComponent<UIButton>();
        if (c == null) c = go.GetComponent<UIButton3D>();
        if (c == null) c = go.GetComponent<UISlider>();
        return c;
    }

    // Whether the control on this object would take a press now.
    public static bool TakesInput(GameObject go)
    {
        IEZInput c = FindControl(go) as IEZInput;
        return c != null && c.TakesInput;
    }

    // False when the object has no control or the control ignores input now.
    public static bool Tap(GameObject go) { return Add(Kind.Tap, go, 0f); }
    public static bool Hold(GameObject go) { return Add(Kind.Hold, go, 0f); }
    public static bool SetSliderValue(GameObject go, float value) { return Add(Kind.Slide, go, value); }

    public static void Release()
    {
        Start(new Gesture { kind = Kind.Release });
    }

    static bool Add(Kind kind, GameObject go, float value)
    {
        IEZInput target = FindControl(go) as IEZInput;
        if (target == null || (kind == Kind.Slide && !(target is UISlider)))
            return false;
        bool takes = target.TakesInput;
        Start(new Gesture { kind = kind, target = target, value = value });
        return takes;
    }

    static void Start(Gesture g)
    {
        EnsurePump();
        if (s_current == null)
            Begin(g);
        else
            s_queue.Enqueue(g);
    }

    static void Begin(Gesture g)
    {
        s_current = g;
        if (g.kind == Kind.Release || !Alive(g.target) || !g.target.TakesInput)
            return;
        g.pressed = true;
        g.target.InputPress();
        if (g.kind == Kind.Hold)
            s_held = g.target;
    }

    // Called at the end of every frame (LateUpdate of the pump object).
    internal static void EndOfFrame()
    {
        Gesture g = s_current;
        s_current = null;
        if (g != null && g.kind == Kind.Release)
        {
            IEZInput held = s_held;
            s_held = null;
            LetGo(held, 0f, false);
        }
        else if (g != null && g.pressed && g.kind != Kind.Hold)
            LetGo(g.target, g.value, g.kind == Kind.Slide);
        if (s_queue.Count > 0)
            Begin(s_queue.Dequeue());
    }

    // Release over the control (a tap, or the end of a drag); ignored when it no longer takes input,
    // except that a slider's knob is let go.
    static void LetGo(IEZInput c, float value, bool drag)
    {
        if (!Alive(c))
            return;
        if (!c.TakesInput)
        {
            if (c is UISlider)
                ((UISlider)c).m_knobState = UIButton.CONTROL_STATE.NORMAL;
            return;
        }
        if (drag)
            ((UISlider)c).DragTo(value);
        else
            c.InputRelease();
    }

    static bool Alive(IEZInput c)
    {
        return c != null && (Object)c != null;
    }

    static void EnsurePump()
    {
        // The pump must be live in the running engine (EngineHost.Start forgets earlier objects).
        if (s_pump != null)
            foreach (GameObject live in EngineHost.SceneObjects())
                if (live == s_pump.gameObject)
                    return;
        s_queue.Clear();
        s_current = null;
        s_held = null;
        GameObject go = new GameObject("EZGUI_UIInput");
        s_pump = go.AddComponent<UIInputPump>();
        Object.DontDestroyOnLoad(go);
    }
}

// Stand-in only: the object whose LateUpdate ends UIInput's gestures each frame (EZGUI's UIManager role).
internal class UIInputPump : MonoBehaviour
{
    void LateUpdate()
    {
        UIInput.EndOfFrame();
    }
}
