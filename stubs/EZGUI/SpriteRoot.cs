// Stand-in for EZGUI / SpriteManager 2's SpriteRoot (the base of sprites and controls), written for this game's scripts.
using UnityEngine;

public abstract class SpriteRoot : MonoBehaviour
{
    public float width;
    public float height;
    public Color color = Color.white;

    protected virtual void Awake()
    {
        EZCommon.EnsureRenderer(this);
    }

    // The sprite's renderer; created if the object has none yet.
    public new Renderer renderer { get { return EZCommon.EnsureRenderer(this); } }

    public Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    public void SetColor(Color c)
    {
        color = c;
    }

    public void SetSize(float w, float h)
    {
        width = w;
        height = h;
    }
}
