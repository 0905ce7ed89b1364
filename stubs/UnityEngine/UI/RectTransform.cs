// Stand-in for Unity's UnityEngine.RectTransform: a Transform that holds its anchors, pivot and size; nothing is laid out.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        // The size is sizeDelta plus the anchors' share of the parent's rect, placed around the pivot.
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                RectTransform p = parent as RectTransform;
                if (p != null)
                {
                    Vector2 ps = p.rect.size;
                    size.x += (anchorMax.x - anchorMin.x) * ps.x;
                    size.y += (anchorMax.y - anchorMin.y) * ps.y;
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
