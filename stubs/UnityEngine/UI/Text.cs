// Stand-in for Unity's UnityEngine.UI.Text: holds its string and settings; nothing is laid out or drawn.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public HorizontalWrapMode horizontalOverflow;
    }
}

namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
}
