// Stand-in for Unity's UnityEngine.TextMesh, Font and FontStyle: holds its string and settings; nothing is drawn.
namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class Font : Object
    {
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public FontStyle fontStyle;
    }
}
