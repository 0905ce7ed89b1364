// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: a data holder for a colour; nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
