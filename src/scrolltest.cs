using UnityEngine;
using UnityEngine.UI;
//Used to test the functionality of the photo reel and the 'layer' photos.

public class scrolltest : MonoBehaviour {
	public Sprite test1;//Used to store the sprites used or controlled.
	public Image bindImage;//Used to bind the image to controlled by this script.

	/// <summary>
	/// The bound image shows the test sprite when the scene starts.
	/// </summary>
	void Start () {
		//Used to set the sprite test1 to the locked image.
		bindImage.sprite = test1;
	}
	
	void Update () {
	
	}
}
