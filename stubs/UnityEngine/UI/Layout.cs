// Stand-in for Unity's UnityEngine.UI layout components (CanvasScaler, layout groups): data holders; nothing is laid out.
namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    /// <summary>
    /// Unity lines children up in a row; here nothing moves.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Corner startCorner;
        public Axis startAxis;
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }
}
