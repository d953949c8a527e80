// Stand-in helpers shared by the EZGUI stand-in types (no EZGUI counterpart): the renderer every
// sprite and text has, and the input entry points UIInput drives.
using UnityEngine;

internal static class EZCommon
{
    public const int IgnoreRaycastLayer = 2;

    // EZGUI sprites and texts always carry a renderer (SM2 adds a MeshRenderer).
    public static Renderer EnsureRenderer(Component c)
    {
        Renderer r = c.GetComponent<Renderer>();
        if (r == null)
            r = c.gameObject.AddComponent<MeshRenderer>();
        return r;
    }

    // Whether the UI ray would reach the control: object active, behaviour enabled, not on
    // "Ignore Raycast", and its collider (if any) enabled.
    public static bool Reachable(MonoBehaviour b)
    {
        if (b == null || !b.enabled || !b.gameObject.active || b.gameObject.layer == IgnoreRaycastLayer)
            return false;
        Collider c = b.GetComponent<Collider>();
        return c == null || c.enabled;
    }

    // Calls a parameterless method by name on a script, as EZGUI's methodToInvoke does.
    public static void InvokeMethod(MonoBehaviour script, string method)
    {
        if (script == null || string.IsNullOrEmpty(method))
            return;
        System.Reflection.MethodInfo mi = null;
        for (System.Type t = script.GetType(); t != null && mi == null; t = t.BaseType)
            mi = t.GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly,
                null, System.Type.EmptyTypes, null);
        if (mi == null)
        {
            Debug.LogError("Trying to Invoke method: " + script.GetType().Name + "." + method + " couldn't be called.");
            return;
        }
        mi.Invoke(script, null);
    }
}

// What UIInput can press and release (UIButton, UIActionBtn, UIButton3D, UISlider's knob).
internal interface IEZInput
{
    bool TakesInput { get; }
    void InputPress();
    void InputRelease();   // release over the control: a tap
}
