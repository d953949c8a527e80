// Stand-in for the Unity engine's Texture, Texture2D and MovieTexture (UnityEngine), written for this game's scripts.
// Blank placeholders: no pixels, no frames.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Takes the size from a PNG header; no pixels are kept. False when the data is not a PNG.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
                return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    // A movie with no frames: Play does not start it, so it is never playing.
    public class MovieTexture : Texture
    {
        public bool isPlaying => false;
        public void Play() { }
        public void Stop() { }
    }
}
