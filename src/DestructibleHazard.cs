/*
 * Makes a damaging object into a hazard that hits whatever touches it on chosen layers. Start
 * turns the public flags into a layer mask once. Each trigger or solid contact is then checked
 * against that mask, passed to the target's Destructible, and counted toward self-destruction.
 * Ground contacts are handled separately. A linked enemy receives the hits this object takes and
 * dies in its place.
 */
using UnityEngine;


public class DestructibleHazard : DestructibleDamage
{
	public bool hitPlayers = true;
	public bool hitEnemies = true;

	public bool destroyWhenHit;
	public int hitTimes;

	public bool canHurtBuilding;
	public bool canDestroyTrap;
	public bool canTriggerEnvironment;
	public bool destroyResources;
	public bool destroyByGround;
	public DestructibleEnemy linkedEnemy; //Link to the enemy that this hazard is associated with. If the enemy gets destroyed, then this hazard gets destroyed as well.
	
	/// <summary>
	/// Built in Start, so changing the hit flags afterwards does not change what gets attacked.
	/// </summary>
	protected LayerMask attackableLayers;

    protected override void Start()
	{
		base.Start();

		attackableLayers = 0;

		if(hitPlayers)
		{
			attackableLayers = attackableLayers | (1 << Layers.Player);

			// Instant-death hazards also reach players on the PlayerIgnore layer.
			if(isInstantDeath)
				attackableLayers = attackableLayers | (1 << Layers.PlayerIgnore);
		}

		if(hitEnemies)
			attackableLayers = attackableLayers | (1 << Layers.Enemy);
		
		if(canHurtBuilding)
			attackableLayers = attackableLayers | (1 << Layers.Building);

		// Slowing hazards add PlayerIgnore so that OnTriggerExit2D can reach those players as
		// well.
		if((damageElement & DamageElements.SLOW) != 0)
			attackableLayers = attackableLayers | (1 << Layers.PlayerIgnore);

		// Forces a single hit. A hitTimes of 0 otherwise never counts down, because the countdown
		// only runs while it is positive.
		if(destroyWhenHit)
			hitTimes = 1;
	}
	
	public override void GotTriggerin(DestructibleDamage collisionDestruct)
	{
		base.GotTriggerin(collisionDestruct);

		if(linkedEnemy != null)
			linkedEnemy.GotTriggerin(collisionDestruct);
	}

	/// <summary>
	/// Solid collisions go through the trigger path, so both kinds of collider are treated alike.
	/// </summary>
	protected override void OnCollisionEnter2D(Collision2D collision)
	{
		OnTriggerEnter2D(collision.collider);
	}
	
	protected void OnCollisionExit2D(Collision2D collision)
	{
		OnTriggerExit2D(collision.collider);
	}

	protected override void OnTriggerEnter2D(Collider2D collider)
	{
		GameObject colliderObj = collider.gameObject;

		if(((1 << colliderObj.layer) & Layers.GroundMask) != 0)
		{
			if(canTriggerEnvironment)
			{
				IInteractive inter = colliderObj.GetComponent<IInteractive>();

				if(inter != null)
				{
					PlayHitEffect(0.5f);
					inter.GotTriggerin(this);
				}
			}

			// Only a solid ground collider ends the hazard. Ground triggers only activate
			// interactive objects.
			if(destroyByGround && !collider.isTrigger)
				HitGround(colliderObj);
		}
			
		if(((1 << colliderObj.layer) & attackableLayers) != 0)
		{
			PlayHitEffect(0.5f);

			Destructible destruct = Destructible.TryGetDestructible(colliderObj);

			if(destruct != null)
				destruct.GotTriggerin(this);
			
			if(hitTimes > 0)
			{
				// Example: with hitTimes 3, the third attackable contact brings it to 0, which
				// kills the linked enemy or destroys the root.
				hitTimes--;

				if(hitTimes == 0)
				{
					if(linkedEnemy != null)
						linkedEnemy.KillEnemy();
					else
						StartCoroutine(DoDestroy(rootTransform));
				}
			}
		}
		else if(canDestroyTrap && colliderObj.layer == Layers.Trap)
		{
			Trap trap = colliderObj.GetComponent<Trap>();
			trap.GotDestroy();
		}

		if(destroyResources && colliderObj.layer == Layers.Resource)
			Object.Destroy(colliderObj);
	}

	protected override void OnTriggerExit2D(Collider2D collider)
	{
		// Only slowing hazards send exit notices.
		if((damageElement & DamageElements.SLOW) == 0)
			return;
        
		GameObject colliderObj = collider.gameObject;

		if(((1 << colliderObj.layer) & attackableLayers) != 0)
		{
			Destructible destruct = Destructible.TryGetDestructible(colliderObj);
			
			if(destruct != null)
				destruct.GotTriggerOut(this);
		}
	}

	protected virtual void HitGround(GameObject collisionObject)
	{
		PlayHitEffect();

		if(linkedEnemy != null)
			linkedEnemy.KillEnemy();
		else
			StartCoroutine(DoDestroy(rootTransform));
	}
}
