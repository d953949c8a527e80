// Stand-in for the Unity engine's Texture, Texture2D and MovieTexture (UnityEngine), written for this game's scripts.
// Blank placeholders: no pixels, no frames; a movie only has a length.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    // A movie with blank frames: it plays from Play() until its length has run on the game clock, or until Stop().
    public class MovieTexture : Texture
    {
        float m_end = float.NegativeInfinity;
        public float duration { get; set; }
        public bool isPlaying => Time.time < m_end;
        public void Play() { m_end = Time.time + duration; }
        public void Stop() { m_end = float.NegativeInfinity; }
    }
}
