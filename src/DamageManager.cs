/*
 * A scene-wide singleton that holds damage-feedback settings and helpers. It maps trigger tags and
 * damage elements to status-effect parameters, and maps equipment color types to tint data. It
 * spawns pooled floating damage and heal numbers, flashes a full-screen vignette with optional
 * controller rumble, and runs 2D overlap queries into one shared buffer. Awake builds every lookup
 * table, so the Get methods only work after it has run. Leaving a level stops all running
 * coroutines and hides the vignette, which is created on first use and kept across scene loads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DamageManager : Singleton<DamageManager> {
	/// <summary>
	/// Each of the four effect assets is registered in Awake under its own triggerTag and under one
	/// DamageElements value. Two assets sharing a triggerTag would make Dictionary.Add throw.
	/// </summary>
	[Tooltip("Repeated damage at set interval for X seconds")]
	public FireStatusEffect fireEffectParams;
	[Tooltip("Stunned for X seconds")]
	public BaseStatusEffect iceEffectParams;
	[Tooltip("Reduced movement speed for X seconds")]
	public SlowStatusEffect slowEffectParams;
	[Tooltip("Guaranteed Critical Damage for X seconds")]
	public BaseStatusEffect poisonEffectParams;

	public GameObject offscreenIndicatorPrefab;
	public GameObject vignettePrefab;

	[Tooltip("Percent of damage applied when no color matches")]
	[Range(0f, 1f)]
	public float nonMatchingColorDamage;

	public List<EquipmentColor.TintMapping> equipmentColorTintMappings;

	public Color initialDamageTextColor = Color.white;
	public Color playerDamageTextColor = Color.red;
	public Color enemyDamageTextColor = Color.magenta;
	public Color criticalHitTextColor = Color.yellow;
	public Color armorReductionTextColor = Color.cyan;
	public Color increaseHealthTextColor = Color.green;

	public Color playerDamageColor = Color.red;
	public Color tdBaseDamageColor = Color.yellow;

	/// <summary>
	/// ShowDamageText clamps non-critical text size between smallHitTextSize and this value.
	/// Critical hits use criticalHitTextSize instead.
	/// </summary>
	public int maxTextSize = 20;
	public int smallHitTextSize = 15;
	public int mediumHitTextSize = 25;
	public int criticalHitTextSize = 45;
	public int increaseHealthTextSize = 30;
	/// <summary>
	/// Caps only the upper bound of the random lifetime of damage text.
	/// </summary>
	public float maxTextDuration = 3.0f;
	public float offscreenDamageIndicatorDuration = 1f;
	public float glowEffectDuration = 1f;

	public bool isEquipmentColorEnabled = true;
	public bool useEquipmentColorToTintSpawnPointMarkers = true;
	[Range(0f, 1f)]
	[Tooltip("Percent of damage applied when one out of two colors match")]
	public float halfMatchingColorDamage = 0.5f;
	public float sweetSpotMultiplier = 2.0f;
	public float critMultiplier = 1.5f;
	public float minTimeBetweenDamage = 0.1f;

	public bool showEnemyHealthBar = true;
	public GameObject enemyHealthBarPrefab;
	public Vector2 enemyHealthBarOffset = Vector2.down;
	public Color defaultHealthBarColor = Color.magenta;
	public Material brokenItemMaterial;
	public Color brokenItemHealthBarColor = Color.gray;
	public float healthBarVisibleDuration = 1.0f;
	public float healthBarFadeDuration = 0.5f;

	public float playerDamageRumbleStrength = 0.5f;
	public float tdBaseDamageRumbleStrength = 1f;

	/// <summary>
	/// Keyed by colorType from equipmentColorTintMappings. A type missing from that list makes the
	/// Get methods at the end throw KeyNotFoundException.
	/// </summary>
	protected Dictionary<EquipmentColor.ColorType, EquipmentColor.TintMapping> _equipmentColorTintMap;
	protected Dictionary<string, BaseStatusEffect> tagToStatusEffectMap;
	protected Dictionary<DamageElements, BaseStatusEffect> elementToStatusEffectMap;
	protected Coroutine _vignetteCoroutine;
	protected GameObject _vignetteGO;
	protected Image _vignetteImage;
	/// <summary>
	/// One buffer is shared by every overlap query. Each call overwrites it, and hits beyond 100
	/// are dropped.
	/// </summary>
	private Collider2D[] _overlapResults = new Collider2D[100];
	private RaycastHit2D[] _raycastHits = new RaycastHit2D[10];

	public Collider2D[] overlapResults {
		get { return _overlapResults; }
	}

	public RaycastHit2D[] raycastHits {
		get { return _raycastHits; }
	}

	//------------------------------------------------------------
	// LIFECYCLE FUNCTIONS
	//------------------------------------------------------------

	protected override void Awake() {
		// The base singleton setup runs before the maps are filled.
		base.Awake();

		tagToStatusEffectMap = new Dictionary<string, BaseStatusEffect>();
		tagToStatusEffectMap.Add(fireEffectParams.triggerTag, fireEffectParams);
		tagToStatusEffectMap.Add(iceEffectParams.triggerTag, iceEffectParams);
		tagToStatusEffectMap.Add(slowEffectParams.triggerTag, slowEffectParams);
		tagToStatusEffectMap.Add(poisonEffectParams.triggerTag, poisonEffectParams);

		elementToStatusEffectMap = new Dictionary<DamageElements, BaseStatusEffect>();
		elementToStatusEffectMap.Add(DamageElements.FIRE, fireEffectParams);
		elementToStatusEffectMap.Add(DamageElements.ICE, iceEffectParams);
		elementToStatusEffectMap.Add(DamageElements.POISON, poisonEffectParams);
		elementToStatusEffectMap.Add(DamageElements.SLOW, slowEffectParams);

		_equipmentColorTintMap = new Dictionary<EquipmentColor.ColorType, EquipmentColor.TintMapping>();
		// Each mapping also gets a rich-text color tag built from its tint, with channels
		// truncated to bytes. For example, tint (1, 0.5, 0) gives 255, 127, 0 and the tag
		// "<color=#FF7F00>".
		foreach(EquipmentColor.TintMapping mapping in equipmentColorTintMappings) {
			_equipmentColorTintMap.Add(mapping.colorType, mapping);
			mapping.colorTag = string.Format("<color=#{0:X2}{1:X2}{2:X2}>", (int)(mapping.tint.r * 255), (int)(mapping.tint.g * 255), (int)(mapping.tint.b * 255));
		}

		// The handler is removed in OnDestroy. That check guards against GameManager already being
		// destroyed during teardown.
		GameManager.S.exitLevelEvent += OnExitLevel;
	}

	protected override void OnDestroy() {
		if(GameManager.S != null) {
			GameManager.S.exitLevelEvent -= OnExitLevel;
		}

		base.OnDestroy();
	}

	private void OnExitLevel(string nextLevel) {
		StopAllCoroutines();

		if(_vignetteGO != null) {
			_vignetteGO.SetActive(false);
		}
	}

	/// <summary>
	/// Returns null for an unknown tag instead of throwing, so callers must null-check.
	/// </summary>
	public BaseStatusEffect GetStatusEffectForTag(string tag) {
		if (tagToStatusEffectMap.ContainsKey(tag)) {
			return tagToStatusEffectMap[tag];
		}
		return null;
	}

	public BaseStatusEffect GetStatusEffectForElement(DamageElements damageElement) {
		if (elementToStatusEffectMap.ContainsKey(damageElement)) {
			return elementToStatusEffectMap[damageElement];
		}
		return null;
	}

	/// <summary>
	/// Text spawns in initialDamageTextColor and is tweened to its final color. A critical hit
	/// overrides the armor color because it is checked last. Example with 50 damage: sizeValue is
	/// 0.5, so the lifetime is random in 0.8–1.1 (if maxTextDuration allows). Size is floor(25)
	/// clamped to 20, and the fade time is 2.5, cut to the lifetime.
	/// </summary>
	public void ShowDamageText(Transform targetTransform, int dmgTaken, bool isPlayer, bool armorReduction, bool criticalHit) {
		if(GameManager.S.IsLoadingLevel()) {
			return;
		}

		float sizeValue = dmgTaken * 1 / 100.0f;
		float minDuration = 0.3f + sizeValue;
		float maxDuration = 0.6f + sizeValue;
		maxDuration = Mathf.Min(maxDuration, maxTextDuration);
		float duration = UnityEngine.Random.Range(minDuration, maxDuration);

		int multipliedHit = Mathf.FloorToInt(dmgTaken * 0.5f);
		int textSize = Mathf.Clamp(multipliedHit, smallHitTextSize, maxTextSize);

		FontStyle fontStyle = FontStyle.Normal;
		Color textColor = isPlayer ? playerDamageTextColor : enemyDamageTextColor;

		if(armorReduction) {
			textColor = armorReductionTextColor;
		}

		if(criticalHit) {
			textColor = criticalHitTextColor;
			textSize = criticalHitTextSize;
			fontStyle = FontStyle.Bold;
		}

		// The pooled object must carry a Rigidbody2D and a MeshRenderer, because both are fetched
		// without null checks.
		GameObject damageNumberGO = PoolManager.S.GetBattleText(targetTransform.position, dmgTaken.ToString(), initialDamageTextColor, duration, textSize, fontStyle);

		float randomX = UnityEngine.Random.Range(-3.0f, 3.0f);

		// Launches the number upward at 12 units/s with a random sideways drift in [-3, 3].
		Vector3 travelVelocity = new Vector3(randomX, 12.0f);
		damageNumberGO.GetComponent<Rigidbody2D>().velocity = travelVelocity;

		MeshRenderer meshRenderer = damageNumberGO.GetComponent<MeshRenderer>();
		float colorFadeTime = dmgTaken * 5 / 100.0f;
		colorFadeTime = Mathf.Min(duration, colorFadeTime);
		StartCoroutine(TweenTextMeshColor(meshRenderer, initialDamageTextColor, textColor, colorFadeTime));
	}

	/// <summary>
	/// Same timing and motion as the other overload, but the caller sets size and final color.
	/// There is no critical or armor logic and the style stays default.
	/// </summary>
	public void ShowDamageText(Transform targetTransform, int dmgTaken, int fontSize, Color textColor) {
		if(GameManager.S.IsLoadingLevel()) {
			return;
		}

		PoolManager poolManager = PoolManager.S;

		float sizeValue = dmgTaken * 1 / 100.0f;
		float minDuration = 0.3f + sizeValue;
		float maxDuration = 0.6f + sizeValue;
		maxDuration = Mathf.Min(maxDuration, maxTextDuration);
		float duration = UnityEngine.Random.Range(minDuration, maxDuration);

		GameObject damageNumberGO = poolManager.GetBattleText(targetTransform.position, dmgTaken.ToString(), initialDamageTextColor, duration, fontSize);

		float randomX = UnityEngine.Random.Range(-3.0f, 3.0f);

		Vector3 travelVelocity = new Vector3(randomX, 12.0f);
		damageNumberGO.GetComponent<Rigidbody2D>().velocity = travelVelocity;

		MeshRenderer meshRenderer = damageNumberGO.GetComponent<MeshRenderer>();
		float colorFadeTime = dmgTaken * 5 / 100.0f;
		colorFadeTime = Mathf.Min(duration, colorFadeTime);
		StartCoroutine(TweenTextMeshColor(meshRenderer, initialDamageTextColor, textColor, colorFadeTime));
	}

	/// <summary>
	/// Lerps once per frame from start to target. With a duration of zero or less (for example 0
	/// damage), the loop is skipped and the target color is set at once.
	/// </summary>
	private IEnumerator TweenTextMeshColor(MeshRenderer textRenderer, Color startColor, Color targetColor, float duration) {
		float timeElapsed = 0.0f;

		while(timeElapsed < duration) {
			Color interpolatedColor = Color.Lerp(startColor, targetColor, timeElapsed / duration);
			textRenderer.material.color = interpolatedColor;
			yield return null;
			timeElapsed += Time.deltaTime;
		}

		//ensure the target color is set at the very end
		textRenderer.material.color = targetColor;
	}

	/// <summary>
	/// Heal numbers appear directly in the final color with no tween. They live briefly (0.15–0.3
	/// s), spread wider sideways, and skip the level-loading check.
	/// </summary>
	public void ShowHealthIncreasedText(int increaseHp, Vector3 position) {
		string text = increaseHp.ToString();
		float duration = UnityEngine.Random.Range(0.15f, 0.3f);
		GameObject increaseHpTextGO = PoolManager.S.GetBattleText(position, text, increaseHealthTextColor, duration, increaseHealthTextSize);
		float randomX = UnityEngine.Random.Range(-5.0f, 5.0f);
		increaseHpTextGO.GetComponent<Rigidbody2D>().velocity = new Vector3(randomX, 12.0f);
	}

	/// <summary>
	/// Any glow still running is stopped first, so only one coroutine drives the shared vignette
	/// image.
	/// </summary>
	public void ShowScreenVignette(Color color, bool glow=true, bool useVibration=false) {
		if(_vignetteCoroutine != null) {
			StopCoroutine(_vignetteCoroutine);
			_vignetteCoroutine = null;
		}

		// Created on first use and marked DontDestroyOnLoad, so later scenes reuse the same object
		// and Image.
		if(_vignetteGO == null) {
			_vignetteGO = Instantiate(vignettePrefab) as GameObject;
			DontDestroyOnLoad(_vignetteGO);
			_vignetteImage = _vignetteGO.GetComponentInChildren<Image>();
		}

		// With glow the vignette fades out by itself. Without glow it stays solid until
		// HideScreenVignette is called.
		if(glow) {
			_vignetteCoroutine = StartCoroutine(DoGlowEffect(color, useVibration));
		} else {
			_vignetteImage.color = color;
			_vignetteGO.SetActive(true);
		}

		// The Chroma flash always uses glowEffectDuration, even when glow is false.
		RazerChromaManager razerManager = Singleton<RazerChromaManager>.Instance;
		if(razerManager != null) {
			razerManager.FlashColor(color, glowEffectDuration);
		}
	}

	public void HideScreenVignette() {
		if(_vignetteCoroutine != null) {
			StopCoroutine(_vignetteCoroutine);
			_vignetteCoroutine = null;
		}

		if(_vignetteGO != null) {
			_vignetteGO.SetActive(false);
		}
	}

	/// <summary>
	/// The first frame uses the passed color's own alpha. Afterwards alpha is 1 -
	/// elapsed/glowEffectDuration, so with a duration of 1 the alpha is 0.75 after 0.25 s.
	/// </summary>
	protected IEnumerator DoGlowEffect(Color vignetteColor, bool useVibration) {
		_vignetteGO.SetActive(true);
		Color color = vignetteColor;
		float startTime = Time.time;
		float timeElapsed = 0.0f;

		while(timeElapsed < glowEffectDuration) {
			_vignetteImage.color = color;
			yield return null;

			timeElapsed = Time.time - startTime;
			color.a = 1.0f - (timeElapsed / glowEffectDuration);

			if(useVibration) {
				InputManager inputManager = InputManager.S;
				// Each rumble lasts two frames so it overlaps the next frame's refresh. Its
				// strength follows the fading alpha.
				float rumbleDuration = Time.deltaTime * 2f;
				int playerCount = inputManager.playerCount;
				for(int i = 0; i < playerCount; i++) {
					inputManager.StartControllerRumble(i, playerDamageRumbleStrength * color.a, rumbleDuration);
				}
			}
		}

		// Clearing the handle lets ShowScreenVignette know no glow is running.
		_vignetteGO.SetActive(false);
		_vignetteCoroutine = null;
	}

	/// <summary>
	/// All four overloads return the shared _overlapResults array. Only the first numOverlaps
	/// entries are valid, and they are overwritten by the next query, so callers must consume them
	/// first.
	/// </summary>
	public void GetOverlapAreaResults(Collider2D area, out Collider2D[] overlaps, out int numOverlaps) {
		numOverlaps = Physics2D.OverlapAreaNonAlloc(area.bounds.min, area.bounds.max, _overlapResults);
		overlaps = _overlapResults;
	}

	/// <summary>
	/// Same as above, limited to colliders on layers in layerMask.
	/// </summary>
	public void GetOverlapAreaResults(Collider2D area, LayerMask layerMask, out Collider2D[] overlaps, out int numOverlaps) {
		numOverlaps = Physics2D.OverlapAreaNonAlloc(area.bounds.min, area.bounds.max, _overlapResults, layerMask);
		overlaps = _overlapResults;
	}

	/// <summary>
	/// Takes explicit corners instead of a collider's bounds.
	/// </summary>
	public void GetOverlapAreaResults(Vector2 min, Vector2 max, out Collider2D[] overlaps, out int numOverlaps) {
		numOverlaps = Physics2D.OverlapAreaNonAlloc(min, max, _overlapResults);
		overlaps = _overlapResults;
	}

	public void GetOverlapAreaResults(Vector2 min, Vector2 max, LayerMask layerMask, out Collider2D[] overlaps, out int numOverlaps) {
		numOverlaps = Physics2D.OverlapAreaNonAlloc(min, max, _overlapResults, layerMask);
		overlaps = _overlapResults;
	}

	/// <summary>
	/// Indexes the map directly, so it throws for a color type with no configured mapping. The next
	/// three getters behave the same way.
	/// </summary>
	public Color GetTintColor(EquipmentColor.ColorType colorType) {
		return _equipmentColorTintMap[colorType].tint;
	}

	public GameObject GetHitFxPrefab(EquipmentColor.ColorType colorType) {
		return _equipmentColorTintMap[colorType].hitFxPrefab;
	}

	public string GetColorTag(EquipmentColor.ColorType colorType) {
		return _equipmentColorTintMap[colorType].colorTag;
	}

	public string GetDisplayName(EquipmentColor.ColorType colorType) {
		// Looks up the mapping's nameTextID through DialogController and returns the localized
		// text.
		return DialogController.S.GetLocalizedText(_equipmentColorTintMap[colorType].nameTextID);
	}
}
