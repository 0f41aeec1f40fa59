// Stand-in for Unity UI's ScrollRect and GraphicRaycaster (UnityEngine.UI.dll): positions are held, nothing scrolls or is hit.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        RectTransform m_Content;

        // The scrolled content; made as the editor's default scroll view has it ("Viewport/Content") when none is set.
        public RectTransform content
        {
            get
            {
                if (m_Content == null)
                {
                    GameObject viewport = new GameObject("Viewport"), c = new GameObject("Content");
                    viewport.transform.SetParent(transform, false);
                    c.transform.SetParent(viewport.transform, false);
                    m_Content = (RectTransform)c.transform;
                }
                return m_Content;
            }
            set { m_Content = value; }
        }

        // Starts at the top left, where a scroll view opens.
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }

    public class GraphicRaycaster : BaseRaycaster { }
}
