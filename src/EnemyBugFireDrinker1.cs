/*
 * A flying enemy paces left and right within hoverRadius of its start X. When its view field sees
 * an environment-layer object tagged "Fire", it dives to just above it, drinks it and climbs back
 * to the height it dived from. The FlyToward coroutine moves it on every dive and climb along a
 * straight line bent by the bending offset. It then hands off to CheckAfterArrive, which moves
 * currentState from Dive to Drink or from Fly to Hover. Once it holds fire, CheckAttack can start
 * a faster dive at the first target, and arriving there kills it with an explosion.
 */
using UnityEngine;
using System.Collections;

public class EnemyBugFireDrinker1 : Enemy , IViewField
{
	private enum FireDrinkerState { Hover, Dive, Fly, Drink }
	/// <summary>
	/// Starts as Hover, the first enum value; the cycle is Hover, Dive, Drink, Fly, Hover, and a
	/// dive made while holding fire ends in Die instead.
	/// </summary>
	private FireDrinkerState currentState;

	public float drinkFireTime = 2f;
	public float hoverRadius = 10f;
	public float diveSpeed = 3f;

	public Collider2D explodeCollider;
	public GameObject explodeParticle;
	public GameObject botSprite;
	public Color fullColor;

	private bool isWithFire;
	private GameObject targetFire;
	private bool isFlyingBack;

	public Collider2D viewfield;
	/// <summary>
	/// maxX and minX are the hover limits, set in Start and re-centred by ResetHoverPath.
	/// </summary>
	private float maxX;
	private float minX;
	private float originY;

	private GameObject attackTarget;

	private Vector3 previousPoint;
	private Vector3 targetPoint;
	private float flyspeed;

	/// <summary>
	/// Offset added at the middle of each flight, scaled by sin(t·π): at t = 0.5 the body is 0.5
	/// units below the straight line, and at both ends it is on the line.
	/// </summary>
	private Vector3 bending = Vector3.down * 0.5f;

	/// <summary>
	/// -1 means no colour tween is running, so EnterTornado only cancels an id above -1.
	/// </summary>
	private int _tweenID = -1;

	protected override void Start ()
	{
		base.Start ();
		maxX = transform.position.x + hoverRadius;
		minX = transform.position.x - hoverRadius;
		originY = transform.position.y;
	}
	protected override void UpdateEnemyMovement()
	{
		// The tornado owns the movement while the enemy is inside it.
		if (isInTornado)
			return;
		base.UpdateEnemyMovement ();
		// Change direction if touch hover limit X
		if( currentState == FireDrinkerState.Hover && !isStopMovement)
		{
			if( isPatrol )
			{
				// The limit is tested only in the direction it is moving, so after a flip it does
				// not flip again while it is still just past the limit.
				if( direction == Directions.RIGHT && transform.position.x >= maxX ||
					direction == Directions.LEFT && transform.position.x <= minX )
				{
					Flip();
				}
			}
		}
		else if( isStopMovement )
		{
			// Also runs in the non-Hover states, for example during Drink, holding the body still.
			rigidBody2D.velocity = Vector2.zero;
		}
	}
	protected bool CheckAttack()
	{
		if( isWithFire && !isAttacking && targets.Count != 0 )
		{
			// Stops any running flight by name first, so two FlyToward coroutines never move the
			// transform at once.
			StopCoroutine(nameof(FlyToward));
			Attack();
			return true;
		}

		return false;
	}
	protected override void Attack ()
	{
		base.Attack ();

		previousPoint = transform.position;
		// CheckAttack calls this only when targets is not empty.
		targetPoint = targets[0].transform.position;
		currentState = FireDrinkerState.Dive;
		flyspeed = diveSpeed * 2f;
		StartCoroutine( nameof(FlyToward) );
	}
	private IEnumerator FlyToward()
	{
		isMovementOverride = true;
		float startTime = Time.time;
		// Travel time is distance over speed; for example, 6 units at flyspeed 3 takes 2 s, and t
		// is elapsed time divided by 2.
		float journeyLength = Vector3.Distance( previousPoint, targetPoint );
		float timeToTravel = journeyLength / flyspeed;
		float t = 0;
		while( t < 1f )
		{
			var currentPos = Vector3.Lerp( previousPoint , targetPoint , t );
			currentPos += bending * Mathf.Sin( t * Mathf.PI );
			transform.position = currentPos;
			yield return null;
			t = ( Time.time - startTime ) / timeToTravel;
		}
		transform.position = targetPoint;
		CheckAfterArrive ();
	}
	protected override void HitAttackableObject ()
	{
		OffensiveKnockBack ();

		// If it's diving, return back to sky
		if( isMovementOverride && currentState == FireDrinkerState.Dive )
		{
			StopCoroutine( nameof(FlyToward) );
			viewfield.enabled = false;
			Invoke( nameof(ReturnHover) , 0.5f );
		}
	}
	protected override void HitUnAttackableObject ()
	{
		justChangedDirection = false;
		rigidBody2D.velocity = Vector2.zero;
		Flip ();
		// If it's diving, return back to sky
		if( isMovementOverride && currentState == FireDrinkerState.Dive )
		{
			StopCoroutine( nameof(FlyToward) );
			ReturnHover();
		}
	}
	protected void ReturnHover()
	{
		previousPoint = transform.position;
		// originY is the hover height from Start, stored again when a fire dive starts.
		targetPoint = new Vector3( transform.position.x , originY , 0);
		currentState = FireDrinkerState.Fly;
		// Straight climb; CheckAfterArrive restores the downward bend on arrival.
		bending = Vector3.zero;
		flyspeed = speedH;
		StartCoroutine( nameof(FlyToward) );
	}
	IEnumerator DrinkFire()
	{
		StopMovement();
		// The tween id is kept so that EnterTornado can cancel the colour change if a tornado
		// interrupts the drink.
		LTDescr tween = LeanTween.color( botSprite.gameObject , fullColor , drinkFireTime);
		_tweenID = tween.id;

		yield return new WaitForSeconds(drinkFireTime);
		_tweenID = -1;
		isWithFire = true;
		// Doubled once per completed drink; later climbs and Attack dives use the faster speed.
		speedH *= 2;

		ResumeMovement();
		Destroy ( targetFire );

		// Fly back to hover space
		previousPoint = transform.position;
		// bending is not reset here, so this climb keeps the downward curve, unlike ReturnHover
		// and ExitTornado.
		targetPoint = new Vector3( transform.position.x , originY , 0);
		currentState = FireDrinkerState.Fly;
		flyspeed = speedH;
		StartCoroutine( nameof(FlyToward) );
	}
	private void CheckAfterArrive()
	{
		if( currentState == FireDrinkerState.Dive )
		{
			if( isWithFire )
			{
				// A dive made while holding fire ends here; Die sees isWithFire and explodes.
				Die ();
			}
			else
			{
				StartCoroutine( nameof(DrinkFire) );
				// change state to DRINK
				currentState = FireDrinkerState.Drink;
				// Wait for animation and destroy the target fire
			}
		}
		else if( currentState == FireDrinkerState.Fly )
		{
			currentState = FireDrinkerState.Hover;
			isMovementOverride = false;
			bending = Vector3.down * 0.5f;

			viewfield.enabled = true;
		}
	}
	protected void Explode()
	{
		GameObject particleInstance = Instantiate (explodeParticle, transform.position, Quaternion.identity);
		Destroy ( particleInstance , 0.5f);
		// Activate explode collider
		explodeCollider.transform.parent = null;
		explodeCollider.enabled = true;
		Destroy ( explodeCollider.gameObject , 0.1f );
	}
	public void ResetHoverPath()
	{
		// Re-centres the patrol on the current X, used after a tornado has moved the enemy.
		maxX = transform.position.x + hoverRadius;
		minX = transform.position.x - hoverRadius;
	}
	public override void EnterTornado (TornadoField tornado)
	{
		base.EnterTornado (tornado);
		// Hover has no coroutine to stop; Dive and Fly stop the flight, and Drink stops the drink
		// and its tween.
		if( currentState == FireDrinkerState.Dive || currentState == FireDrinkerState.Fly )
		{
			StopCoroutine( nameof(FlyToward) );
		}
		else if( currentState == FireDrinkerState.Drink )
		{
			StopCoroutine( nameof(DrinkFire) );
			if (_tweenID > -1) {
				LeanTween.cancel(_tweenID);
				_tweenID = -1;
			}
		}
	}
	public override void ExitTornado (TornadoField tornado)
	{
		base.ExitTornado (tornado);
		ResetHoverPath ();
		previousPoint = transform.position;
		// Climbs straight back to originY; if a drink was interrupted, isWithFire stays false and
		// the fire is not destroyed.
		targetPoint = new Vector3( transform.position.x , originY , 0);
		currentState = FireDrinkerState.Fly;
		flyspeed = speedH;
		bending = Vector3.zero;
		StartCoroutine( nameof(FlyToward) );
	}
	public override void Die()
	{
		// Check explode if it has fire
		if( isWithFire )
			Explode ();

		base.Die ();
	}
	#region IViewField implementation

	public void SeeTargetIn (int viewFieldNum, GameObject target)
	{
		// The cast uses Unity's overloaded equality, so a destroyed object also counts as null.
		if( (UnityEngine.Object)target == null ){
			return;
		}
		// Every seen object, fire included, goes into targets.
		TryAddTarget( target );

		// Lets fly
		if( !isWithFire && currentState == FireDrinkerState.Hover && target.layer == Layers.Environment && target.CompareTag("Fire") )
		{
			previousPoint = transform.position;
			// save target
			targetFire = target;
			// The dive aims one unit above the fire.
			targetPoint = target.transform.position + new Vector3( 0 , 1 , 0);
			currentState = FireDrinkerState.Dive;
			flyspeed = diveSpeed;
			// store position y
			originY = transform.position.y;
			StartCoroutine( nameof(FlyToward) );
		}
	}

	public void SeeTargetOut (int viewFieldNum, GameObject target)
	{
		TryRemoveTarget( target );
	}

	#endregion
}
