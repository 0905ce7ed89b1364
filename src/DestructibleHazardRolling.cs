using UnityEngine;


public class DestructibleHazardRolling : DestructibleHazard
{
	public CircleStone rollingStone;
	public CircleCollider2D rollingCollider;
	protected LayerMask ignoreMask;
	[Tooltip("Stone must be traveling at least this fast for it to deal damage")]
	public float damageSpeedThreshold = 0.5f;

	protected override void Start()
	{
		base.Start();

		// Falls back to a CircleStone on the same object when none is assigned in the inspector.
		if(rollingStone == null)
			rollingStone = this.GetComponent<CircleStone>();

		// Player weapons are added so the stone can be struck whether it is rolling or not.
		attackableLayers |= (1 << Layers.PlayerWeapon);
		ignoreMask = (1 << Layers.Resource) | (1 << Layers.Building) | (1 << Layers.BuildingPlatform) | (1 << Layers.IgnoreCollider);
	}

	protected override void OnTriggerEnter2D(Collider2D collider)
	{
		GameObject colliderObj = collider.gameObject;

		if(colliderObj.layer == Layers.PlayerWeapon)
		{
			base.OnTriggerEnter2D(collider);
			return;
		}

		if(((1 << colliderObj.layer) & ignoreMask) != 0)
		{
			// Collisions with these layers are switched off for good, so the stone rolls through
			// them from then on.
			Physics2D.IgnoreCollision(rollingCollider, collider);
			return;
		}

		Vector2 rollVelocity = rollingStone._rigidbody.velocity;

		//Don't deal damage unless moving
		if(rollVelocity.magnitude < damageSpeedThreshold)
			return;

		// Colliders without a Rigidbody2D never take damage from the stone.
		Rigidbody2D attackerRB = TryGetComponent<Rigidbody2D>(colliderObj);

		if(attackerRB != null)
		{
			Vector2 dir = (collider.bounds.center - rollingStone.triggerCollider.bounds.center).normalized;
			
			// A target mostly below the stone's centre, meaning it is being rolled over, is always
			// hit whatever the travel direction.
			if(dir.y < 0 && Mathf.Abs(dir.y) > Mathf.Abs(dir.x))
			{
				base.OnTriggerEnter2D(collider);
				return;
			}
			
			float collisionAngle = Vector2.Angle(rollVelocity.normalized, dir);
			
			//If the angle is +-90 from facing direction, then that means the collider is facing the rolling stone,
			//so don't apply damage. However, if the angle is < 90 or > 270, then the collider is facing the same way as the rolling stone,
			//so the rolling stone just ran into the back of the collider, which should apply damage.
			if(collisionAngle < 90 || collisionAngle > 270)
			{
				base.OnTriggerEnter2D(collider);
				return;
			}
		}
	}
}
