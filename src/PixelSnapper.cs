/*
 * Each time a camera is about to render the object, works out how far the renderer's screen-space
 * centre sits from the nearest whole pixel, as a fraction of its on-screen size. It writes that
 * offset, with the reciprocal on-screen size, to the _PixelData vector of every material on the
 * renderer. The vector is sent only when a value changes, and the component enables itself only
 * while the renderer is visible.
 */
using UnityEngine;

// Add this script to any object you want snapped to pixel-perfect positions from the camera's point of view.
public class PixelSnapper : MonoBehaviour
{
	private Material[]	_materials;
	private int			_numMaterials;
	private Renderer	_renderer;
	private Transform	_transform;
	/// <summary>
	/// x and y hold the sub-pixel offset as a fraction of the screen size; z and w hold one over
	/// the on-screen width and height in pixels.
	/// </summary>
	private Vector4		_pixelData	= Vector4.zero;

	//----------------------------------------------------------------------------------------------------------------------
	void Start()
	{
		_renderer       = GetComponent<Renderer>();
		// Cached in Start, so materials assigned to the renderer later are not updated.
		_materials      = _renderer.materials;
		_numMaterials   = _materials.Length;
		_transform      = transform;

		// Starts disabled when not visible; from then on the visibility callbacks switch it.
		enabled = _renderer.isVisible;
	}

	//----------------------------------------------------------------------------------------------------------------------
    void OnBecameVisible()
	{
		enabled	= true;
	}

	//----------------------------------------------------------------------------------------------------------------------
    void OnBecameInvisible()
	{
		enabled	= false;
	}

	//----------------------------------------------------------------------------------------------------------------------
	private void OnWillRenderObject() 
	{
		Camera      cam         = Camera.current;

		bool    somethingChanged    = false;

		Bounds      bounds              = _renderer.bounds;
		Vector3     lowerLeft           = cam.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.min.y, bounds.center.z));
		Vector3     upperRight          = cam.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.max.y, bounds.center.z));
		float       boundsScreenWidth   = upperRight.x - lowerLeft.x;
		float       boundsScreenHeight  = upperRight.y - lowerLeft.y;
		float       invBoundsScreenWidth    = 1.0f / boundsScreenWidth;
		float       invBoundsScreenHeight   = 1.0f / boundsScreenHeight;

		if (_pixelData.z != invBoundsScreenWidth || _pixelData.w != invBoundsScreenHeight)
		{
			_pixelData.z                 = invBoundsScreenWidth;
			_pixelData.w                 = invBoundsScreenHeight;
			somethingChanged    = true;
		}

		Vector3     centerScreen        = cam.WorldToScreenPoint(bounds.center);
		Vector2     localScale          = (Vector2)_transform.localScale;
		// Example: a centre at x 100.3 px and a width of 50 px give z 0.02 and x 0.3 × 0.02 =
		// 0.006. A negative x scale flips it to -0.006.
		float       dXPS = Mathf.Sign(localScale.x) * _pixelData.z * (centerScreen.x - Mathf.Round(centerScreen.x));
		float       dYPS = Mathf.Sign(localScale.y) * _pixelData.w * (centerScreen.y - Mathf.Round(centerScreen.y));

		if (_pixelData.x != dXPS || _pixelData.y != dYPS)
		{
			_pixelData.x                 = dXPS;
			_pixelData.y                 = dYPS;
			somethingChanged    = true;
		}

		if (somethingChanged)
		{
			// Skipped when nothing changed, so a still object causes no material updates.
			for (int i = 0; i < _numMaterials; i++)
			{
				_materials[i].SetVector("_PixelData", _pixelData);
			}
		}
	}
}
