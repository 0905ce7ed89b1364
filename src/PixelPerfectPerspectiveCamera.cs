using UnityEngine;

/// <summary>
/// Keeps a perspective camera pixel perfect: at the z = 0 plane, where the sprites are, one sprite
/// pixel covers pixelZoom screen pixels. Setting pixelZoomChanged makes it refit the field of view
/// on the next LateUpdate.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PixelPerfectPerspectiveCamera : MonoBehaviour
{
	public int pixelZoom = 1;
	public bool pixelZoomChanged = true;
	[Tooltip("Sprite pixels per world unit")]
	public float pixelsPerUnit = 100f;

	private Camera _camera;

	void Awake()
	{
		_camera = GetComponent<Camera>();
	}

	void LateUpdate()
	{
		if (!pixelZoomChanged)
		{
			return;
		}
		pixelZoomChanged = false;

		float distance = Mathf.Abs(transform.position.z);
		if (_camera == null || pixelZoom < 1 || distance <= 0f)
		{
			return;
		}
		// Half the screen height in world units at the sprite plane, e.g. 1080 px at zoom 3 and
		// 100 px per unit: 1080 / (2 * 3 * 100) = 1.8 units.
		float halfHeight = Screen.height / (2f * pixelZoom * pixelsPerUnit);
		_camera.fieldOfView = 2f * Mathf.Atan(halfHeight / distance) * Mathf.Rad2Deg;
	}
}
