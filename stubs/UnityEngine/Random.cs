// Stand-in for the Unity engine's Random and LayerMask (UnityEngine.dll).
namespace UnityEngine
{
    /// <summary>
    /// Draws from one System.Random; value and float Range never return their maximum, unlike
    /// Unity's inclusive ranges.
    /// </summary>
    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();
        public static float value { get { return (float)s_Random.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName)
        {
            int i = System.Array.IndexOf(s_Builtin, layerName);
            return string.IsNullOrEmpty(layerName) ? -1 : i;
        }
    }
}
