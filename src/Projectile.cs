/*
 * Moves a 2D bullet by setting its Rigidbody2D velocity from a direction, angle and speed, tints
 * its sprite through one color-tween coroutine, and retires it either by returning it to
 * PoolManager or by destroying it. A shot is set up through SetPoolPrefab/SetSource, then
 * SetBullet, and optionally SetExistTime and BulletFadeIn. DestroyProjectile then fades the sprite
 * and trail before TryResetAndReturnToPool runs. OnEnable turns physics back on and clears the
 * destroyed flag for reuse, while OnDisable fires destroyedCallback and cancels pending timers and
 * coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Projectile : MonoBehaviour {
	
	public Directions toward;
	public float speed;
	public float existTime;
	protected Vector2 vectorSpeed;
	public float bulletAngle;
	
	public GameObject[] particleFxPrefabs;
	public float fadeoutTime;
	public GameObject collisionParticle = null;
	public ParticleSystem trailFx;

	public SpriteRenderer spriteRender;
	public Rigidbody2D _rigidbody;

	public float weaponChargeRate;

	protected GameObject _particleFx;
	/// <summary>
	/// Pooled copies of particleFxPrefabs parented to this object. Index i matches
	/// particleFxPrefabs[i], which the non-pooled branch of TryResetAndReturnToPool relies on when
	/// handing them back.
	/// </summary>
	protected List<GameObject> fxInstances;

	protected GameObject _poolPrefab;
	protected DestructibleDamage[] destructibles;

	protected float _fadeInTime;
	private Coroutine _fadeCoroutine;
	private Color _tweenTargetColor;

	public bool isAbleToBounce = true;

	public Vector2 projectileVelocity = Vector2.zero;

	protected bool _isDestroyed;

	public float fadeOutDuration = 0.2f;

	protected MonoBehaviour _source;
	public MonoBehaviour source {
		get {
			return _source;
		}
	}

	public System.Action<Projectile> destroyedCallback;

	protected Color _baseColor = Color.white;

	protected virtual void Awake() {
		if (spriteRender == null) {
			spriteRender = GetComponent<SpriteRenderer>();
			if (spriteRender == null) {
				Debug.LogWarning(this + ": please assign SpriteRenderer");
			}
		}
		if (_rigidbody == null) {
			_rigidbody = GetComponent<Rigidbody2D>();
		}

		// The authored sprite color is both the fade-in target and the color restored on pooling.
		_baseColor = spriteRender.color;
	}

	private void OnEnable() {
		StartParticle();
		_rigidbody.simulated = true;
		_isDestroyed = false;
	}
	private void OnDisable() {
		if (GameManager.isShuttingDown) {
			return;
		}
		if (destroyedCallback != null) {
			destroyedCallback(this);
		}
		CancelBulletDestroy();

		// Stopping coroutines aborts any fade in progress, so _fadeCoroutine is cleared to match.
		StopAllCoroutines();
		_fadeCoroutine = null;
	}

	public void SetSource(MonoBehaviour source) {
		_source = source;
	}

	public void SetPoolPrefab(GameObject prefab) {
		_poolPrefab = prefab;
	}

	public virtual void SetBullet(Directions fireToward, float fireAngle, float projectileSpeed) {
		SetBullet(fireToward, fireAngle, projectileSpeed, true);
	}

	/// <summary>
	/// Angle and direction set both orientation and velocity. Example: angle 30 and speed 10 give
	/// components 10·(int)toward·cos30 ≈ 8.66·(int)toward and 10·sin30 = 5. Any pending lifetime is
	/// cancelled first so a reused bullet starts without the old timer.
	/// </summary>
	public virtual void SetBullet(Directions fireToward, float fireAngle, float projectileSpeed, bool rotateBullet) {
		CancelBulletDestroy();
		
		speed = projectileSpeed;
		toward = fireToward;
		bulletAngle = fireAngle;
		if (rotateBullet) {
			Transform _transform = transform;
			if(fireToward == Directions.RIGHT){
				Vector3 tempScale = _transform.localScale;
				tempScale.x = Mathf.Abs(tempScale.x);
				_transform.localScale = tempScale;
				_transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, fireAngle));
			} else {
				Vector3 tempScale = _transform.localScale;
				// Other directions mirror the sprite with a negative x scale, flipping only when
				// positive so repeated calls don't toggle it back; the angle is negated to match
				// the mirror.
				if (tempScale.x > 0f) {
					tempScale.x *= -1f;
					_transform.localScale = tempScale;
				}
				_transform.rotation = Quaternion.Euler(new Vector3(0, 0, -fireAngle));
			}
		}
		
		float angleInRadians = bulletAngle * Mathf.Deg2Rad;
		vectorSpeed = new Vector2(projectileSpeed * (int)toward * Mathf.Cos(angleInRadians), projectileSpeed * Mathf.Sin(angleInRadians));
		
		_rigidbody.velocity = vectorSpeed;
	}

	public void SetExistTime(float time) {
		existTime = time;
		Invoke("DestroyProjectile", time);
	}

	public void BulletFadeIn(float fadeTime) {
		_fadeInTime = fadeTime;
		if (fadeTime > 0f) {
			_fadeCoroutine = StartCoroutine(ColorTween(Color.clear, _baseColor, _fadeInTime));
		}
		else {
			spriteRender.color = _baseColor;
		}
	}

	public void BulletFadeOut() {
		if (_fadeCoroutine != null) {
			StopCoroutine(_fadeCoroutine);
			_fadeCoroutine = null;
		}
		_fadeCoroutine = StartCoroutine(
			ColorTween(spriteRender.color, Color.clear, fadeOutDuration));
	}

	/// <summary>
	/// Lerps once per frame and then snaps to the target. The target is re-read from
	/// _tweenTargetColor each frame so SetColor can change it. Example: duration 0.2 with 0.05 s
	/// frames gives t = 0, 0.25, 0.5, 0.75, then the exact target.
	/// </summary>
	private IEnumerator ColorTween(Color initialColor, Color targetColor, float duration) {
		_tweenTargetColor = targetColor;

		float timeElapsed = 0f;
		while (timeElapsed < duration) {
			float t = timeElapsed / duration;
			spriteRender.color = Color.Lerp(initialColor, _tweenTargetColor, t);
			yield return null;

			timeElapsed += Time.deltaTime;
		}
		spriteRender.color = _tweenTargetColor;
		_fadeCoroutine = null;
	}

	public void SetColor(Color newColor) {
		_baseColor = newColor;
		// During a fade-in the new color becomes the tween target instead of being overwritten by
		// the next lerp step. During a fade-out (target clear), or with no tween, it is applied
		// directly.
		if (_fadeCoroutine != null && _tweenTargetColor != Color.clear) {
			_tweenTargetColor = newColor;
		}
		else {
			spriteRender.color = newColor;
		}
	}

	public void CancelBulletDestroy() {
		CancelInvoke("DestroyProjectile");
	}

	protected void StartParticle() {
		if (trailFx != null) {
			var emission = trailFx.emission;
			emission.enabled = true;
		}

		if (spriteRender == null && particleFxPrefabs.Length == 0) {
			return;
		}
		
		if (fxInstances == null && particleFxPrefabs.Length > 0) {
			fxInstances = new List<GameObject>(particleFxPrefabs.Length);
			PoolManager pm = PoolManager.S;
			foreach (var prefab in particleFxPrefabs) {
                var fxInstance = pm.GetObject(prefab, Vector3.zero);
                fxInstance.transform.SetParent(transform, false);
				fxInstances.Add(fxInstance);
			}
		}
	}

	public virtual void DestroyProjectile() {
		if (!isActiveAndEnabled) {
			return;
		}
		if (!_isDestroyed) {
			_isDestroyed = true;
			
			_rigidbody.simulated = false;
			StartCoroutine(FadeOutAndDestroy());
		}
	}

	/// <summary>
	/// Waits for the longer of the sprite fade and the trail particle lifetime. Example: fade 0.2
	/// and trail lifetime 0.5 give a 0.2 s fade and then a 0.3 s wait.
	/// </summary>
	protected IEnumerator FadeOutAndDestroy() {
		float maxFadeOutDuration = fadeOutDuration;
		if (trailFx != null) {
			maxFadeOutDuration = Mathf.Max(maxFadeOutDuration, trailFx.main.startLifetime.constant);
			var emission = trailFx.emission;
			emission.enabled = false;
		}

		if (fadeOutDuration > 0f) {
			yield return ColorTween(spriteRender.color, Color.clear, fadeOutDuration);
		}
		if (maxFadeOutDuration > fadeOutDuration) {
			yield return new WaitForSeconds(maxFadeOutDuration - fadeOutDuration);
		}
		TryResetAndReturnToPool();
	}

	/// <summary>
	/// Pooled bullets are deactivated first, which runs OnDisable and destroyedCallback, then reset
	/// and handed to PoolManager with their fx children still attached. Unpooled bullets give their
	/// fx instances back to the pool before being destroyed.
	/// </summary>
	protected virtual void TryResetAndReturnToPool() {
		if (_poolPrefab != null) {
			gameObject.SetActive(false);
			spriteRender.color = _baseColor;
			_rigidbody.velocity = Vector2.zero;
			if (_particleFx != null) {
				Destroy(_particleFx.gameObject);
				_particleFx = null;
			}
			if (destructibles != null) {
				for (int i = 0, iend = destructibles.Length; i < iend; i++) {
					destructibles[i].SetStatusEffect(null);
				}
			}
			PoolManager.S.PutObject(_poolPrefab, gameObject);
		}
		else {
			if (fxInstances != null) {
				PoolManager pm = PoolManager.S;
				for (int i = 0, iend = fxInstances.Count; i < iend; i++) {
					GameObject fxInstance = fxInstances[i];
					if (fxInstance != null) {
						pm.PutObject(particleFxPrefabs[i], fxInstance);
					}
				}
				fxInstances.Clear();
			}
			Destroy(gameObject);
		}
	}

	protected virtual void OnTriggerEnter2D(Collider2D collider) {
		if (collider.GetComponent<Projectile>()) {
			return;
		}
		PoolManager.S.TryPlayPooledEffect(collisionParticle, transform.position, -1f);

		BaseStatusEffect statusEffect = Singleton<DamageManager>.Instance.GetStatusEffectForTag(collider.gameObject.tag);
		if (statusEffect != null) {
			Transform fxAttachTransform = transform;

			// Inactive children are included. If a child is a DestructibleWeaponCluBow with a
			// particleAnchor, the effect attaches there; with several, the last one wins.
			destructibles = GetComponentsInChildren<DestructibleDamage>(true);
			for (int i = 0, iend = destructibles.Length; i < iend; i++) {
				DestructibleDamage destructible = destructibles[i];
				destructible.SetStatusEffect(statusEffect);

				var clusBow = destructible as DestructibleWeaponCluBow;
				if (clusBow != null && clusBow.particleAnchor != null) {
					fxAttachTransform = clusBow.particleAnchor;
				}
			}

			if (_particleFx == null && statusEffect.projectileFxPrefab != null) {
				_particleFx = Instantiate(statusEffect.projectileFxPrefab);
				_particleFx.transform.SetParent(fxAttachTransform, false);
				_particleFx.transform.localPosition = Vector3.zero;
			}
		}
	}

	protected virtual void OnCollisionEnter2D(Collision2D collision) {
		OnTriggerEnter2D(collision.collider);
	}
}
