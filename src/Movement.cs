/*
 * Drives a 2D body horizontally at a constant speed and flips direction when it hits an
 * obstacle-layer object ahead of it. Hits are taken on the object itself or relayed from
 * sub-objects. Once a hero is assigned, a coroutine steers toward the hero's position plus an
 * offset instead, and collision flipping is suspended. The integer cast of the current Directions
 * value serves as a sign for speed and offsets. Every flip also mirrors the local scale and raises
 * DirectionChangedEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Movement : MonoBehaviour {

	// Constants
	protected const string kAnimParam_Speed = "Speed";
	/// <summary>
	/// Horizontal distance to the follow target within which the follow coroutine sets zero
	/// velocity.
	/// </summary>
	protected const float moveThreshold = 0.1f;

	public enum MovementType {
		Walk,	// Gravity obeyer
		Patrol,
		Climb,	// Gravity only while the object is not rotated
		Hover,	// No gravity
		Fly		// No gravity
	}

	// Public variables
	public MovementType movementType;
	public float speed = 1f;
	public Directions initialDirection = Directions.RIGHT;

	public event System.Action<Directions> DirectionChangedEvent;

	public Rigidbody2D rigidbody;
	public CollisionRelay[] collidableSubobjects;
	public LayerMask obstacleLayer;
	public Animator animator;


	// Private variables
	protected Transform _transform;
	protected Hero _followHero;	// If available, movement overrides other types to follow hero
	protected Vector2 _followOffset;
	protected Directions _currentDirection;
	/// <summary>
	/// Null means no follow coroutine runs, which lets SetTargetHero start only one at a time.
	/// </summary>
	protected Coroutine _followCoroutine;

	 
	


	

	// MonoBehaviour methods
	void Awake() {
		_transform = transform;
		_currentDirection = initialDirection;
	}

	void OnEnable() {
		foreach (CollisionRelay collidable in collidableSubobjects) {
			if (collidable != null) {
				collidable.collisionEnterEvent += HandleSubobjectCollisionEnter;
			}
		}

		// Runs on every enable, so gravity is re-applied for the current type and the patrol
		// velocity restarts.
		SetMovementType(movementType);
		UpdateVelocity();
	}

	void OnDisable() {
		foreach (CollisionRelay collidable in collidableSubobjects) {
			if (collidable != null) {
				collidable.collisionEnterEvent -= HandleSubobjectCollisionEnter;
			}
		}

		if (rigidbody != null) {
			rigidbody.velocity = Vector2.zero;
		}
		if (animator != null) {
			animator.SetFloat(kAnimParam_Speed, 0f);
		}
		// Deactivation stops running coroutines, so the handle no longer refers to a live one.
		_followCoroutine = null;
	}




	// Private methods
	protected IEnumerator FollowCoroutine() {
		// Waits until Awake has cached the transform.
		while (_transform == null) {
			yield return null;
		}
		while (_followHero != null) {
			Vector2 velocity = Vector2.zero; 

			Vector3 targetPos = _followHero.transform.position;
			// The x offset is multiplied by the hero's direction cast to int, so it mirrors to the
			// hero's other side when that value changes sign. An offset of (2, 1) puts the target
			// 2 units along the hero's direction and 1 unit up.
			targetPos.x += _followOffset.x * (int) _followHero.direction;
			targetPos.y += _followOffset.y;

			if (rigidbody != null) {
				Vector2 movement = targetPos - _transform.position;

				if (Mathf.Abs(movement.x) > moveThreshold) {
					if (!IsSameDirection(movement.x)) {
						ReverseDirection();
					}

					// With no gravity, the body heads straight at the target and is capped at
					// speed. A gap of (3, 4) with speed 2 has length 5, so it is scaled to (1.2,
					// 1.6). Under gravity only velocity.x is chosen, either the remaining gap or
					// full speed in the current direction.
					if (rigidbody.gravityScale == 0f) {
						velocity = movement.magnitude < speed ? movement : movement.normalized * speed;
					}
					else {
						velocity.x = Mathf.Abs(movement.x) < speed ? movement.x : speed * (int) _currentDirection;
					}
				}

				rigidbody.velocity = velocity;

				if (animator != null) {
					animator.SetFloat(kAnimParam_Speed, Mathf.Abs(velocity.x));
				}
			}
			else {
				// Without a rigidbody, the object snaps onto the target every frame.
				_transform.position = targetPos;
			}

			yield return null;
		}
		// Clearing the handle once the hero is null lets a later SetTargetHero start a new
		// coroutine.
		_followCoroutine = null;
	}

	protected void UpdateVelocity() {
		Vector2 velocity = Vector2.zero;

		// Patrol velocity is horizontal: speed times the direction's integer sign.
		velocity.x = speed * (int) _currentDirection;

		if (rigidbody != null) {
			rigidbody.velocity = velocity;
		}
		if (animator != null) {
			animator.SetFloat(kAnimParam_Speed, speed);
		}
	}

	protected void HandleSubobjectCollisionEnter(Collision2D collision) {
		OnCollisionEnter2D(collision);
	}

	protected void OnCollisionEnter2D(Collision2D collision) {
		if (_followHero != null) {
			return;
		}

		// Flips only when the first contact lies on the side the body is heading toward and the
		// other object's layer is in obstacleLayer. Hits from behind or on other layers are
		// ignored.
		if (IsSameDirection(collision.contacts[0].point.x - transform.position.x) && ((1 << collision.gameObject.layer) & obstacleLayer) != 0) {
			ReverseDirection();
		}
	}

	public bool IsSameDirection(float xDiff) {
		// True when xDiff has the same sign as the current direction. A difference of zero counts
		// as not the same.
		return xDiff * (int) _currentDirection > 0f;
	}

	public void ReverseDirection() {
		_currentDirection = DirectionUtil.Flip(_currentDirection);

		// Negating x scale mirrors the object to face the new direction.
		Vector3 scale = transform.localScale;
		scale.x *= -1;
		transform.localScale = scale;

		// While following, the follow coroutine sets velocity, so patrol velocity is not applied
		// here.
		if (_followHero == null) {
			UpdateVelocity();
		}

		if (DirectionChangedEvent != null) {
			DirectionChangedEvent(_currentDirection);
		}
	}

	public void SetMovementType(MovementType nextType) {
		movementType = nextType;

		if (rigidbody != null) {
			switch (movementType) {
				case MovementType.Hover:
				case MovementType.Fly:
					rigidbody.gravityScale = 0f;
					break;
				case MovementType.Climb:
					// Gravity stays on only when the z rotation is exactly 0 degrees. Any tilt at
					// all turns it off.
					rigidbody.gravityScale = _transform.rotation.eulerAngles.z == 0f ? 1f : 0f;
					break;
				case MovementType.Walk:
				case MovementType.Patrol:
				default:
					rigidbody.gravityScale = 1f;
					break;
			}
		}
	}

	public void SetTargetHero(Hero targetHero, Vector2 followOffset) {
		_followHero = targetHero;
		_followOffset = followOffset;

		// A second call while already following only swaps the hero and offset, and the running
		// coroutine reads them on its next frame. Passing null ends the coroutine at its next loop
		// check.
		if (_followHero != null && _followCoroutine == null) {
			_followCoroutine = StartCoroutine(FollowCoroutine());
		}
	}
}
