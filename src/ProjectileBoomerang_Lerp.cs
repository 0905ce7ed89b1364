/*
 * Thrown weapon that flies until it lands on ground, then flies back to a hero along an
 * interpolated path, optionally picking up resources on the way. Three DestructibleWeapon children
 * are toggled so only the one for the current state (outbound, returning, grounded) is active, and
 * spin stops while grounded. FlyBack starts the return once; with autoFlyBack it is scheduled from
 * Awake. The return reads returnHero, which the caller sets, and ends by destroying the object
 * rather than pooling it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileBoomerang_Lerp : Projectile {

	public bool autoFlyBack;
	public LayerMask whatIsGround;
	public DestructibleWeapon forwardDestructible;
	public DestructibleWeapon reverseDestructible;
	public DestructibleWeapon groundDestructible;
	public RotateCircle spin;

	private bool _isGrounded;
	private bool _isFlyingBack;
	public bool isFlyingBack {
		get {
			return _isFlyingBack;
		}
	}

	[System.NonSerialized]
	public Hero returnHero;

	public bool collectResources = true;
	/// <summary>
	/// Resources already attached, so each is picked up once. It stays null when collectResources
	/// is off, which turns collection off.
	/// </summary>
	private List<Resource> _collectedResources;

	public float autoFlyBackTime = 0.25f;
	public float pauseTime = 0.5f;

	public event System.Action GroundedEvent;

	protected override void Awake() {
		base.Awake();
		if (autoFlyBack) {
			Invoke("FlyBack", autoFlyBackTime);
		}
		UpdateDestructibles();

		if (collectResources) {
			_collectedResources = new List<Resource>();
		}
	}

	private void UpdateDestructibles() {
		if (forwardDestructible != null) {
			forwardDestructible.gameObject.SetActive(!_isFlyingBack && !_isGrounded);
		}
		if (reverseDestructible != null) {
			reverseDestructible.gameObject.SetActive(_isFlyingBack && !_isGrounded);
		}
		if (groundDestructible != null) {
			groundDestructible.gameObject.SetActive(_isGrounded);
		}
		if (spin != null) {
			spin.enabled = !_isGrounded;
		}
	}

	protected override void OnTriggerEnter2D(Collider2D collider) {
		base.OnTriggerEnter2D(collider);
		
		// Landing is ignored while returning, for non-ground layers, and for trigger colliders;
		// the base handling above still runs in every case.
		if (_isFlyingBack ||
		    !Layers.IsMatch(collider.gameObject.layer, whatIsGround) ||
		    collider.isTrigger) {
			return;
		}

		// Freezing the body keeps the weapon stuck where it landed.
		_isGrounded = true;
		if (_rigidbody != null) {
			_rigidbody.velocity = Vector3.zero;
			_rigidbody.angularVelocity = 0f;
			_rigidbody.isKinematic = true;
		}
		UpdateDestructibles();

		if (GroundedEvent != null) {
			GroundedEvent();
		}
	}

	/// <summary>
	/// Halts, faces back and waits pauseTime, then moves from the stop point to the hero's muzzle.
	/// The duration is fixed at the start as distance over the original speed: 12 units at speed 24
	/// gives 0.5 s. The target is recomputed each frame, so the path follows a moving hero.
	/// </summary>
	protected IEnumerator FlyBackToHero() {
		_isFlyingBack = true;
		_isGrounded = false;

		float originalSpeed = speed;
		Directions reverseDir = DirectionUtil.Flip(toward);
		// Speed 0 stops it, and the flipped direction turns the sprite around.
		SetBullet(reverseDir, 0f, 0f);
		if (_rigidbody != null) {
			_rigidbody.isKinematic = true;
		}
		UpdateDestructibles();

		yield return new WaitForSeconds(pauseTime);

		Transform _transform = transform;
		Vector3 flyBackStartPos = _transform.position;
		float distanceToHero = Vector2.Distance(returnHero.transform.position, flyBackStartPos);
		float flyBackTime = distanceToHero / originalSpeed;
		float flyBackTimeElapsed = 0f;
		// The loop also ends if returnHero is destroyed mid-flight.
		while (flyBackTimeElapsed < flyBackTime && returnHero != null) {
			Vector3 _transWeaponAmmoFirePos = returnHero.currentWeapon.fireAmmoPosition;
			// The muzzle offset is mirrored when the hero faces left.
			if (returnHero.direction == Directions.LEFT) {
				_transWeaponAmmoFirePos.x *= -1;
			}
			Vector3 heroWeaponPos = returnHero.transform.position + _transWeaponAmmoFirePos;

			float t = flyBackTimeElapsed / flyBackTime;
			Vector3 nextPos = Vector3.Lerp(flyBackStartPos, heroWeaponPos, t);
			
			Vector3 currentPos = _transform.position;
			Vector3 diff = nextPos - currentPos;
			if (_collectedResources != null) {
				// Raycasting along this frame's step catches resources between the old and new
				// positions.
				TryCollectResource(currentPos, diff);
			}

			_rigidbody.velocity = diff;
			_transform.position = nextPos;

			yield return null;
			flyBackTimeElapsed += Time.deltaTime;
		}
		Destroy(gameObject);
	}

	private void TryCollectResource(Vector2 origin, Vector2 diff) {
		// Raycasts briefly include trigger colliders, and the previous global setting is restored
		// right after.
		bool originalQueriesHitTriggers = Physics2D.queriesHitTriggers;
		Physics2D.queriesHitTriggers = true;
		RaycastHit2D[] hits = Singleton<DamageManager>.Instance.raycastHits;
		// The hit buffer is shared through DamageManager; only the first hit entries are valid.
		int hit = Physics2D.RaycastNonAlloc(origin, diff.normalized, hits, diff.magnitude, 1 << Layers.Resource);
		Physics2D.queriesHitTriggers = originalQueriesHitTriggers;

		for (int i = 0; i < hit; i++) {
			Resource resource = hits[i].collider.GetComponent<Resource>();
			if (resource != null &&
			    IsCollectableResourceType(resource.resource) &&
			    !_collectedResources.Contains(resource)) {
				// Parented at the weapon's center and made kinematic so the resource rides along.
				resource.transform.SetParent(transform, true);
				resource.transform.localPosition = Vector3.zero;
				var rigidbody = resource.GetComponent<Rigidbody2D>();
				if (rigidbody != null) {
					rigidbody.isKinematic = true;
				}
				_collectedResources.Add(resource);
			}
		}
	}

	/// <summary>
	/// Every type except the four scrap types can be collected.
	/// </summary>
	private bool IsCollectableResourceType(ResourceTypes resourceType) {
		bool isScrap = resourceType == ResourceTypes.RESOURCE_SCRAP1 ||
			resourceType == ResourceTypes.RESOURCE_SCRAP2 ||
			resourceType == ResourceTypes.RESOURCE_SCRAP3 ||
			resourceType == ResourceTypes.RESOURCE_SCRAP4;
		return !isScrap;
	}

	public void FlyBack() {
		if (!_isFlyingBack) {
			StartCoroutine(FlyBackToHero());
		}
	}
}
