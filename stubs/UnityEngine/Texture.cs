// Stand-in for the Unity engine's Texture, Texture2D and MovieTexture (UnityEngine), written for this game's scripts.
// Blank placeholders: no pixels, no frames.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    // A movie with no frames: Play does not start it, so it is never playing.
    public class MovieTexture : Texture
    {
        public bool isPlaying => false;
        public void Play() { }
        public void Stop() { }
    }
}
