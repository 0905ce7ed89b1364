/*
 * Pins this object to a fixed spot in the GUI camera's viewport, in the editor too, and re-anchors
 * it whenever the screen width changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraAnchor : MonoBehaviour 
{
	[SerializeField] private CameraAnchorTypes m_anchorType = CameraAnchorTypes.UPPER_CENTER;
		
	private float anchorX;
	private float anchorY;
	private float anchorZ;
	
	private float lastScreenWidth;

	// Use this for initialization
	void Start () 
	{
		lastScreenWidth = Screen.width;
		// Viewport z is a distance in world units in front of the camera, so the object sits 9
		// units out from the GUI camera.
		anchorZ = 9;
		SetAnchor();
	}
	// Update is called once per frame
	void Update () 
	{	
		// Only width is watched, so a resize that changes height alone does not re-anchor.
		if(lastScreenWidth != Screen.width)
		{
			lastScreenWidth = Screen.width;
			SetAnchor();
		}
	}
	
	private void SetAnchor()
	{
		Camera camera = null;
		// In play mode the camera comes from the GUI display manager; in the editor it is found by
		// object name.
		if (Application.isPlaying){
			camera = GUIDisplayManager.S.guiCamera;
		} else {
			camera = GameObject.Find("GUICamera").GetComponent<Camera>();
		}
		if (camera == null){
			return;
		}

		// Viewport fractions run 0 to 1 from the lower left; e.g. UPPER_RIGHT puts the point 93%
		// across and 95% up.
		switch(m_anchorType)
		{
			case CameraAnchorTypes.UPPER_LEFT:
				anchorX = .02f;
				anchorY = .95f;
			break;
			case CameraAnchorTypes.UPPER_CENTER:
				anchorX = .5f;
				anchorY = .95f;
			break;
			case CameraAnchorTypes.UPPER_RIGHT:
				anchorX = .93f;
				anchorY = .95f;
			break;
			case CameraAnchorTypes.MIDDLE_LEFT:
				anchorX = .02f;
				anchorY = .5f;
			break;
			case CameraAnchorTypes.MIDDLE_CENTER:
				anchorX = .5f;
				anchorY = .5f;
			break;
			case CameraAnchorTypes.MIDDLE_RIGHT:
				anchorX = .93f;
				anchorY = .5f;
			break;
			case CameraAnchorTypes.LOWER_LEFT:
				anchorX = .02f;
				anchorY = .1f;
			break;
			case CameraAnchorTypes.LOWER_CENTER:
				anchorX = .5f;
				anchorY = .1f;
			break;
			case CameraAnchorTypes.LOWER_RIGHT:
				anchorX = .93f;
				anchorY = .1f;
			break;
		}
		
		Vector3 cameraPosition = new Vector3(anchorX, anchorY, anchorZ);
		this.gameObject.transform.position = camera.ViewportToWorldPoint(cameraPosition);
	}
}
