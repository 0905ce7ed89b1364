using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Leaves fading copies of a sprite behind a moving character (dash, block, teleport). While
/// generating, a copy is made every generateInterval seconds; each copy fades from startAlpha to
/// clear over imageLifetime seconds and is then destroyed.
/// </summary>
public class AfterImage : MonoBehaviour {

	[Tooltip("Generate from Start on, without StartGenerateSpriteRender")]
	public bool autoRun = false;
	[Tooltip("Sprite to copy; defaults to the SpriteRenderer on this object")]
	public SpriteRenderer sourceSprite;
	public float generateInterval = 0.05f;
	public float imageLifetime = 0.3f;
	public Color imageColor = new Color(1f, 1f, 1f, 0.6f);

	private class Image {
		public SpriteRenderer renderer;
		public float spawnTime;
	}

	private bool _isGenerating;
	private float _lastGenerateTime;
	private List<Image> _images = new List<Image>();

	public bool isGenerating {
		get { return _isGenerating; }
	}

	void Awake() {
		if (sourceSprite == null) {
			sourceSprite = GetComponent<SpriteRenderer>();
		}
	}

	void Start() {
		if (autoRun) {
			StartGenerateSpriteRender();
		}
	}

	public void StartGenerateSpriteRender() {
		if (_isGenerating) {
			return;
		}
		_isGenerating = true;
		// The first copy is made at once rather than one interval later.
		_lastGenerateTime = Time.time - generateInterval;
	}

	public void StopGenerateSpriteRender() {
		// Copies already made keep fading out on their own.
		_isGenerating = false;
	}

	void Update() {
		float now = Time.time;
		if (_isGenerating && sourceSprite != null && now - _lastGenerateTime >= generateInterval) {
			_lastGenerateTime = now;
			GenerateImage();
		}

		for (int i = _images.Count - 1; i >= 0; i--) {
			Image image = _images[i];
			if (image.renderer == null) {
				_images.RemoveAt(i);
				continue;
			}
			float t = imageLifetime > 0f ? (now - image.spawnTime) / imageLifetime : 1f;
			if (t >= 1f) {
				Destroy(image.renderer.gameObject);
				_images.RemoveAt(i);
				continue;
			}
			Color c = imageColor;
			c.a = Mathf.Lerp(imageColor.a, 0f, t);
			image.renderer.color = c;
		}
	}

	void GenerateImage() {
		Transform source = sourceSprite.transform;
		GameObject go = new GameObject(name + "_AfterImage");
		Transform t = go.transform;
		t.position = source.position;
		t.rotation = source.rotation;
		t.localScale = source.lossyScale;

		SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
		sr.sprite = sourceSprite.sprite;
		sr.flipX = sourceSprite.flipX;
		sr.flipY = sourceSprite.flipY;
		sr.color = imageColor;
		sr.sortingLayerID = sourceSprite.sortingLayerID;
		// Drawn just behind the character.
		sr.sortingOrder = sourceSprite.sortingOrder - 1;

		Image image = new Image();
		image.renderer = sr;
		image.spawnTime = Time.time;
		_images.Add(image);
	}

	void OnDisable() {
		_isGenerating = false;
		foreach (Image image in _images) {
			if (image.renderer != null) {
				Destroy(image.renderer.gameObject);
			}
		}
		_images.Clear();
	}
}
