// Stand-in for Unity's UnityEngine.UI.Selectable, Button and ColorBlock: data holders; no input handling.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f) };

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
    }

    public class Button : Selectable
    {
    }

    public class Scrollbar : Selectable
    {
        float _value;
        // Clamped to 0..1 as Unity does.
        public float value { get { return _value; } set { _value = Mathf.Clamp01(value); } }
    }
}
