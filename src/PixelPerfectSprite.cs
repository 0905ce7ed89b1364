using UnityEngine;

/// <summary>
/// Draws its sprite on whole sprite pixels: just before the object renders its position is rounded
/// to the sprite's pixel grid, and right after it is put back, so movement stays smooth.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class PixelPerfectSprite : MonoBehaviour
{
	private SpriteRenderer _spriteRenderer;
	private Transform _transform;
	private Vector3 _unsnappedPosition;
	private bool _isSnapped;

	void Awake()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
		_transform = transform;
	}

	void OnWillRenderObject()
	{
		Sprite sprite = _spriteRenderer != null ? _spriteRenderer.sprite : null;
		if (sprite == null || _isSnapped)
		{
			return;
		}
		float ppu = sprite.pixelsPerUnit;
		_unsnappedPosition = _transform.position;
		Vector3 snapped = _unsnappedPosition;
		snapped.x = Mathf.Round(snapped.x * ppu) / ppu;
		snapped.y = Mathf.Round(snapped.y * ppu) / ppu;
		_transform.position = snapped;
		_isSnapped = true;
	}

	void OnRenderObject()
	{
		if (_isSnapped)
		{
			_transform.position = _unsnappedPosition;
			_isSnapped = false;
		}
	}
}
