using UnityEngine;
using System;

/// <summary>
/// Tracks per-foot ground contacts and front-foot wall contacts for a character whose feet are
/// child CircleCollider2Ds.
/// </summary>
public class GroundCheck : MonoBehaviour
{
	const float kMaxDiagonalAngle = 45f;

	public System.Action<ContactPoint2D> FootCollisionEvent;

	protected FootCollisionInfo[] _footCollisionInfos;
	protected Collider2D _lastGroundCollider;
	protected Vector2 _lastGroundColliderInitialPosition;
	protected bool _isOnDiagonalPlatform;
	protected Collider2D _lastFrontCollider;
	protected Vector2 _groundTangent = Vector2.right;
	protected Vector2 _groundVector = Vector2.down;
	protected Vector2 _forwardVector = Vector2.right;
	protected Directions _direction;
	protected bool _isShiftEnemy; // an enemy with direction based on velocity
	protected bool _isGrounded;
	protected Rigidbody2D _rigidbody;
	protected LayerMask _groundMask;
	protected float _raycastDistance;

	public FootCollisionInfo[] footCollisionInfos { get { return _footCollisionInfos; } }
	public Vector2 groundTangent { get { return _groundTangent; } }
	public Collider2D lastGroundCollider { get { return _lastGroundCollider; } }
	public bool isOnDiagonalPlatform { get { return _isOnDiagonalPlatform; } }

	public void InitGroundChecks(Rigidbody2D rigidbody, bool isShiftEnemy)
	{
		_rigidbody = rigidbody;
		_isShiftEnemy = isShiftEnemy;

		// Uses the layer's collision matrix so raycasts only hit what the character's own layer
		// collides with.
		_groundMask = Physics2D.GetLayerCollisionMask(gameObject.layer);
		InitFootCollisionInfos();

		// Sort the foot list front-to-back (front of the character is determined when the character is facing right)
		// Note that the _isShiftEnemy flag does not care about left-right
		// but we do need it to have a default of facing right
		var trans = _rigidbody.transform;
		var scale = (Vector2) trans.localScale;
		bool flipX = scale.x < 0;
		bool flipY = scale.y < 0;
		bool flipZ = Mathf.Abs(180f - trans.localRotation.eulerAngles.z) < 0.1f;
		// The feet are sorted front-first for a right-facing character, so any combination that
		// mirrors it to face left needs the order reversed.
		if ((flipX && !flipY && !flipZ) || (flipX && flipY && !flipZ) || (!flipX && flipZ))
		{
			Array.Reverse(_footCollisionInfos);
		}
	}

	void InitFootCollisionInfos()
	{
		// Runs once. A collision callback may arrive before InitGroundChecks, so both paths call
		// this.
		if (_footCollisionInfos != null) { return; }

		var footCols = GetComponentsInChildren<CircleCollider2D>();
		int size = footCols.Length;
		_footCollisionInfos = new FootCollisionInfo[size];
		for (int i = 0; i < size; i++)
		{
			_footCollisionInfos[i].collider = footCols[i];
			// -1 marks a foot with no contact yet. UpdateGroundCheck skips it until a collision
			// sets it to 0.
			_footCollisionInfos[i].fixedUpdatesSinceLastCollision = -1;
		}
		// Larger x comes first, so index 0 is the front foot when facing right.
		Array.Sort(_footCollisionInfos, CompareFootCollisionInfos);

		// Raycast distance should be hypotenuse of triangle formed by circle radius (adjacent)
		// and maximum floor angle (angle).
		float footRadius = _footCollisionInfos[0].collider.bounds.extents.x;
		_raycastDistance = footRadius / Mathf.Cos(kMaxDiagonalAngle * Mathf.Deg2Rad);
	}

	protected int CompareFootCollisionInfos(FootCollisionInfo a, FootCollisionInfo b)
	{
		var boundsA = a.collider.bounds;
		var boundsC = b.collider.bounds;
		var centerA = boundsA.center;
		return -centerA.x.CompareTo(boundsC.center.x);
	}

	public void SetDirectionAndGroundVector(Directions direction, Vector2 groundVector)
	{
		_direction = direction;
		_groundVector = groundVector;
		// Rotating the ground vector by 90 degrees gives the walking direction. For example, with
		// down as the ground vector and facing RIGHT, the result is right.
		_forwardVector = Quaternion.Euler(0, 0, _direction == Directions.RIGHT ? 90 : -90) * _groundVector;
	}
	
	/// <summary>
	/// Returns true if any foot is grounded. The first grounded foot in front-to-back order decides
	/// the tangent and the platform, so the front foot takes priority.
	/// </summary>
	public bool UpdateGroundCheck()
	{
		_isGrounded = false;

		int size = _footCollisionInfos.Length;
		for (int i = 0; i < size; i++)
		{
			bool normalDirection = !_isShiftEnemy || _direction == Directions.RIGHT;
			// Shift enemies walk the array backwards when facing left, so i == 0 is always the
			// current front foot.
			int footInfoIndex = normalDirection ? i : size - i - 1;
			bool isFrontFoot = i == 0;
			FootCollisionInfo footInfo = _footCollisionInfos[footInfoIndex];

			if (footInfo.fixedUpdatesSinceLastCollision < 0) // negative value means uninitialized
			{
				continue;
			}

			Collider2D groundCollider = footInfo.lastContactCollider;

			bool grounded = false;

			// Ground is detected if foot collided with something last fixed update
			if (footInfo.fixedUpdatesSinceLastCollision < 1)
			{
				grounded = footInfo.isGrounded && groundCollider != null;
			}
			// A sleeping rigidbody keeps its last ground contact
			if (!grounded && _rigidbody.IsSleeping())
			{
				grounded = groundCollider != null;
			}
			// Kinematic ground collisions don't wake or disturb RigidBodies, so they don't generate OnCollisionStay events.
			if (!grounded && _rigidbody.isKinematic)
			{
				grounded = footInfo.isGrounded && groundCollider != null;
			}
			// No collision or overlap detected so raycast beyond foot to see if still touching the ground
			else if (footInfo.fixedUpdatesSinceLastCollision > 0)
			{
				var raycastHits = Singleton<DamageManager>.Instance.raycastHits;
				int hitCount = Physics2D.RaycastNonAlloc(footInfo.collider.bounds.center, _groundVector, raycastHits, _raycastDistance, _groundMask);
				if (hitCount > 0)
				{
					var firstHit = raycastHits[0];
					footInfo.lastContactCollider = firstHit.collider;
					footInfo.lastContactPt = firstHit.point;
					footInfo.lastContactNormal = firstHit.normal;
					groundCollider = firstHit.collider;
					grounded = true;
				}
			}

			// This becomes 1 after a fresh contact, so a contact counts directly for only one
			// update before raycasting takes over.
			footInfo.fixedUpdatesSinceLastCollision++;
			footInfo.isGrounded = grounded;

			// footInfo is a copy, so it must be written back or the changes are lost.
			_footCollisionInfos[footInfoIndex] = footInfo;

			if (grounded && !_isGrounded)
			{
				_isGrounded = true;
				_groundTangent = Quaternion.Euler(0, 0, _direction == Directions.RIGHT ? -90 : 90) * footInfo.lastContactNormal;
				// A contact normal more than 10 degrees off the ground vector counts as a slope.
				_isOnDiagonalPlatform = !DirectionUtil.IsFacingSameDirection(-footInfo.lastContactNormal, _groundVector, 10f);
				if (_lastGroundCollider != groundCollider)
				{
					// This records where the platform was first stood on, so movement can be
					// measured from there.
					_lastGroundColliderInitialPosition = groundCollider.bounds.center;
					_lastGroundCollider = groundCollider;
				}
				Debug.DrawLine(footInfo.lastContactPt, footInfo.lastContactPt + footInfo.lastContactNormal, Color.white);
				Debug.DrawLine(footInfo.lastContactPt, footInfo.lastContactPt + _groundTangent, isFrontFoot ? Color.green : Color.red);
			}
		}

		// Moving platforms are never treated as slopes, so they get no anti-slope push.
		if (_isOnDiagonalPlatform && IsLastGroundColliderMoving())
		{
			_isOnDiagonalPlatform = false;
		}

		return _isGrounded;
	}

	/// <summary>
	/// Leaves antiSlopeVelocity untouched unless the character is grounded on a slope.
	/// </summary>
	public void GetAntiSlopeVelocity(float mass, ref Vector2 antiSlopeVelocity)
	{
		// Apply a force to character going down diagonal to counteract the slow fall
		if (_isGrounded && _isOnDiagonalPlatform)
		{
			if (_groundTangent.y > 0)
			{
				float theta = Vector2.Angle(DirectionUtil.GetUnitVector(_direction), _groundTangent);
				// Scales with steepness. For example, theta 30, mass 2 gives (30/90)*2*0.1 ≈ 0.067
				// along the tangent.
				antiSlopeVelocity = (theta / 90f) * mass * 0.1f * _groundTangent;
			}
			else
			{
				antiSlopeVelocity = Vector2.zero;
			}
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		OnFootCollision(collision.contacts[0]);
	}

	protected void OnFootCollision(ContactPoint2D contactPt)
	{
		// Caution: OnCollisionEnter2D is sent to the character root, but in some instances can be sent to the weapon script
		if (_footCollisionInfos == null) {
			InitFootCollisionInfos();
		}

		if (FootCollisionEvent != null) {
			FootCollisionEvent(contactPt);
		}

		// Matches on otherCollider, which is our own foot collider in this contact.
		int index = Array.FindIndex(_footCollisionInfos, fci => fci.collider == contactPt.otherCollider);
		if (index < 0)
		{
			Debug.LogError(name + " foot collision but no matching foot collider");
			return;
		}
		FootCollisionInfo footInfo = _footCollisionInfos[index];

		// Contacts within 45 degrees of straight down count as ground. Anything else may be a
		// wall.
		bool isGroundContact = DirectionUtil.IsFacingSameDirection(-contactPt.normal, _groundVector, kMaxDiagonalAngle);
		if (!isGroundContact)
		{
			if (footInfo.collider == GetFrontFootInfo().collider)
			{
				// Front foot is used to detect walls in front of the character
				Vector2 contactVector = contactPt.point - (Vector2)footInfo.collider.bounds.center;
				// A wall counts only if the contact point lies on the forward half of the front
				// foot.
				bool isWallCollision = DirectionUtil.IsFacingSameDirection(_forwardVector, contactVector, 90f);
				if (isWallCollision)
				{
					_lastFrontCollider = contactPt.collider;
				}
			}
			return;
		}

		// Previous fixed update collision takes precendence over this fixed update collision
		// this is because this callback can actually be called more than once per fixed update
		if (footInfo.fixedUpdatesSinceLastCollision == 0 && DirectionUtil.IsFacingSameDirection(_forwardVector, footInfo.lastContactPt - contactPt.point, 90f))
		{
			return;
		}

		footInfo.fixedUpdatesSinceLastCollision = 0;
		footInfo.isGrounded = true;
		footInfo.lastContactPt = contactPt.point;
		footInfo.lastContactNormal = contactPt.normal;
		footInfo.lastContactCollider = contactPt.collider;

		_footCollisionInfos[index] = footInfo;
	}

	public FootCollisionInfo GetFrontFootInfo()
	{
		int size = _footCollisionInfos.Length;
		// Only shift enemies depend on direction. For everyone else the front is index 0, since
		// the array was already reversed for flipped transforms.
		int frontFootInfoIndex = !_isShiftEnemy || _direction == Directions.RIGHT ? 0 : size - 1;
		return _footCollisionInfos[frontFootInfoIndex];
	}

	public FootCollisionInfo GetBackFootInfo()
	{
		int size = _footCollisionInfos.Length;
		int backFootInfoIndex = !_isShiftEnemy || _direction == Directions.RIGHT ? size - 1 : 0;
		return _footCollisionInfos[backFootInfoIndex];
	}
	public bool IsFrontFootBlocked()
	{
		if (_lastFrontCollider != null)
		{
			var frontFoot = GetFrontFootInfo();
			if (frontFoot.collider.IsTouching(_lastFrontCollider))
			{
				return true;
			}
		}
		// Clears a stale wall once the front foot stops touching it.
		_lastFrontCollider = null;
		return false;
	}

	public bool IsLastGroundColliderMoving()
	{
		if (_lastGroundCollider != null)
		{
			Vector2 distance = (Vector2)_lastGroundCollider.bounds.center - _lastGroundColliderInitialPosition;
			// The platform counts as moved once it is more than 0.1 units away, since 0.01 is the
			// squared distance.
			return distance.sqrMagnitude > 0.01f;
		}
		return false;
	}
}
