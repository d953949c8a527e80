// Stand-in for the Unity engine's LayerMask (UnityEngine), written for this game's scripts.
// The layer table is fixed: Unity's built-in layers and the layers this game's project defines.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[8] = "GUI";
            s_Names[9] = "Road";
            s_Names[10] = "AI";
            s_Names[11] = "Traffic";
            s_Names[12] = "CollidingTraffic";
            s_Names[13] = "FairingWalls";
            s_Names[14] = "FairingOnlyWalls";
            s_Names[15] = "PlayerCarRenderer";
            s_Names[16] = "Ghost";
            s_Names[17] = "GUIPersp";
        }

        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++) if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }
    }
}
