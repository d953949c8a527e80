// Stand-in for EZGUI / SpriteManager 2's PackedSprite, written for this game's scripts.
using UnityEngine;

public class PackedSprite : SpriteRoot
{
    // Writes the sprite's quad UVs (the whole frame) to its mesh.
    public void UpdateUVs()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf == null)
            mf = gameObject.AddComponent<MeshFilter>();
        Mesh mesh = mf.mesh;
        if (mesh == null)
        {
            mesh = new Mesh();
            mf.mesh = mesh;
        }
        mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
    }
}
