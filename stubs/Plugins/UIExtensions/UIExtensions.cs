// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): UIPolygon keeps the polygon it is asked to draw; Gradient is a text colour effect.

namespace UnityEngine.UI.Extensions
{
    public class UIPolygon : MonoBehaviour
    {
        public int sides = 6;                          // the stats hexagon of the game's scene
        public float rotation;
        public float[] VerticesDistances = { 1f, 1f, 1f, 1f, 1f, 1f };

        public void DrawPolygon(int sides, float[] verticesDistances, float rotation)
        {
            this.sides = sides;
            VerticesDistances = verticesDistances;
            this.rotation = rotation;
        }
    }

    public class Gradient : MonoBehaviour { }
}
