// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUIStyle, GUIStyleState, GUIContent, RectOffset):
// nothing is drawn; the texts drawn are recorded and buttons report a press only when one was made pending.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> _drawn = new List<string>();
        static readonly List<string> _pendingClicks = new List<string>();
        static int _frame = -1;

        // Stand-in only: the texts of the labels and buttons drawn during the last frame that drew any, in order.
        public static List<string> StandInDrawn { get { return _drawn; } }

        // Stand-in only: the next GUI.Button call with this text returns true (once).
        public static void StandInClick(string text) { _pendingClicks.Add(text); }

        static void Record(string text)
        {
            if (_frame != Time.frameCount)
            {
                _frame = Time.frameCount;
                _drawn.Clear();
            }
            _drawn.Add(text);
        }

        public static void Label(Rect position, string text)
        {
            Record(text);
        }

        public static bool Button(Rect position, string text)
        {
            Record(text);
            return _pendingClicks.Remove(text);
        }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState onHover = new GUIStyleState();
        public RectOffset padding = new RectOffset();
    }
}
