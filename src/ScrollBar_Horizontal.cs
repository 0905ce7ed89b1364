using UnityEngine;
using UnityEngine.UI;
//Used to control the scroll bar that scrolls the photo viewer in the title sequence.
public class ScrollBar_Horizontal : MonoBehaviour {

	public Scrollbar bindScrollBar;//Used to bind the scroll bar to the horizontal bar in the inspector.

	void Start () {
	
	}
	
	void Update () {
		//Used to scroll the scroll bar.
		if (Input.GetKeyDown (KeyCode.RightArrow)) {
			// Each arrow press moves a quarter of the bar, so four presses go from one end to the
			// other.
			bindScrollBar.value += 0.25f;
			// Clamped to the 0 to 1 range of the scroll bar.
			if (bindScrollBar.value >= 1.0f) {
				bindScrollBar.value = 1f;
			}
		}
		//Used to scroll the scroll bar.
		if (Input.GetKeyDown (KeyCode.LeftArrow)) {
			bindScrollBar.value -= 0.25f;
			if (bindScrollBar.value <= 0) {
				bindScrollBar.value = 0;
			}
		}
	}
}
