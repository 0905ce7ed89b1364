// Stand-in for Unity's UnityEngine.Canvas and CanvasGroup: data holders; nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder;

        // Nothing is laid out, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
