/*
 * Computes the same pixel-snapping vector for a SpriteRenderer's single material. It measures the
 * sprite's on-screen bounds in pixels and the centre's offset from the nearest whole pixel as a
 * fraction of that size. For a sprite packed into a larger texture, the reciprocal size is first
 * scaled by the sprite's share of that texture. The vector is sent only on change, and the
 * component enables itself only while visible.
 */
using UnityEngine;

// Mostly the same as Pixel Snapper, but for a single sprite material, scaled by the sprite's rect when packed in a texture.
public class SpriteSnapper : MonoBehaviour
{
	private Material            _material;
	private SpriteRenderer      _spriteRenderer;
	private Transform			_transform;
	/// <summary>
	/// x and y hold the sub-pixel offset; z and w hold the reciprocal on-screen size, possibly
	/// scaled for packing.
	/// </summary>
	private Vector4             _pixelData  = Vector4.zero;

	//----------------------------------------------------------------------------------------------------------------------
	void Start()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
		_material       = _spriteRenderer.material;
		_transform      = transform;
		// Starts disabled when not visible; OnBecameVisible and OnBecameInvisible switch it from
		// then on.
		enabled         = _spriteRenderer.isVisible;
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
    void OnWillRenderObject()
	{
		bool        somethingChanged    = false;

		Camera      cam                 = Camera.current;
		Bounds      bounds              = _spriteRenderer.bounds;
		Vector3     lowerLeft           = cam.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.min.y, bounds.center.z));
		Vector3     upperRight          = cam.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.max.y, bounds.center.z));
		float       boundsScreenWidth   = upperRight.x - lowerLeft.x;
		float       boundsScreenHeight  = upperRight.y - lowerLeft.y;
		float       invBoundsScreenWidth    = 1.0f / boundsScreenWidth;
		float       invBoundsScreenHeight   = 1.0f / boundsScreenHeight;

		// Assumes a sprite is assigned; MaterialSwapper adds this component only to renderers that
		// have one.
		Sprite      sprite      = _spriteRenderer.sprite;

		if (sprite.packed)
		{
			Texture tex     = sprite.texture;
			// Scales by the sprite rect's share of its texture. Example: a 64 px wide rect in a
			// 1024 px texture multiplies the reciprocal width by 0.0625.
			invBoundsScreenWidth    *= (sprite.rect.width / tex.width);
			invBoundsScreenHeight   *= (sprite.rect.height / tex.height);
		}

		if (_pixelData.z != invBoundsScreenWidth || _pixelData.w != invBoundsScreenHeight)
		{
			_pixelData.z   = invBoundsScreenWidth;
			_pixelData.w   = invBoundsScreenHeight;
			somethingChanged = true;
		}

		Vector3     centerScreen        = cam.WorldToScreenPoint(bounds.center);
		Vector2     localScale          = (Vector2)_transform.localScale;
		// The offset uses the already scaled z and w, so for a packed sprite it is also expressed
		// relative to the sprite's share of the texture.
		float       dXPS = Mathf.Sign(localScale.x) * _pixelData.z * (centerScreen.x - Mathf.Round(centerScreen.x));
		float       dYPS = Mathf.Sign(localScale.y) * _pixelData.w * (centerScreen.y - Mathf.Round(centerScreen.y));

		if (_pixelData.x != dXPS || _pixelData.y != dYPS)
		{
			_pixelData.x   = dXPS;
			_pixelData.y   = dYPS;
			somethingChanged = true;
		}
		
		if (somethingChanged)
		{
			// Sent only when a value changed, so a still sprite causes no material update.
			_material.SetVector("_PixelData", _pixelData);
		}
	}
}
