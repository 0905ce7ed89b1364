/*
 * Hazard that checks layers directly on each trigger entry instead of using a prebuilt mask. It
 * counts the hits that reached a Destructible, and how many of those were enemies;
 * ResetHitCounters sets both counts back to zero. It is removed by destroyWhenHit, by a hitTimes
 * countdown, or by touching ground.
 */
using UnityEngine;


public class DestructibleHazardBite : DestructibleDamage
{
	public int hitTimes;
	public bool destroyWhenHit;
	public int totalHits;
    public int enemyHits;

	public bool canHurtBuilding;
	public bool canDestroyTrap;
	public bool canTriggerEnvironment;
	public bool destroyByGround;

    public void ResetHitCounters()
    {
        totalHits = 0;
        enemyHits = 0;
    }

    protected override void OnTriggerEnter2D(Collider2D collider)
	{
		GameObject colliderObj = collider.gameObject;

		// Ground is matched by its exact layer here, not by a mask.
		if(destroyByGround && colliderObj.layer == Layers.Ground)
			HitGround(colliderObj);

		if(canTriggerEnvironment)
		{
			IInteractive inter = colliderObj.GetComponent<IInteractive>();
			
			if(inter != null)
			{
				PlayHitEffect(0.5f);
				inter.GotTriggerin(this);
			}

			if(destroyByGround && !collider.isTrigger)
				HitGround(colliderObj);
		}

		bool hitEnemy = colliderObj.layer == Layers.Enemy;

		// Enemies and players are always hit. Buildings are hit only with canHurtBuilding, and
		// PlayerIgnore objects only when the damage slows.
		if(hitEnemy || colliderObj.layer == Layers.Player ||
		   (canHurtBuilding && colliderObj.layer == Layers.Building) ||
			((damageElement & DamageElements.SLOW) != 0 && colliderObj.layer.Equals(Layers.PlayerIgnore)))
		{
			PlayHitEffect(0.5f);

			Destructible destruct = Destructible.TryGetDestructible(colliderObj);
			
			if(destruct != null)
            {
				destruct.GotTriggerin(this);
                totalHits++;
                // Counted only when a Destructible was found. Example: one enemy and one player
                // hit give totalHits 2 and enemyHits 1.
                enemyHits += hitEnemy ? 1 : 0;
            }
			
			// destroyWhenHit takes precedence and removes the root after 0.01 seconds. In that
			// case hitTimes is never decremented.
			if(destroyWhenHit)
				Object.Destroy(rootTransform.gameObject, 0.01f);
			else if(hitTimes > 0)
            {
				hitTimes--;
				
				if(hitTimes == 0)
					Object.Destroy(rootTransform.gameObject);
			}
		}
		else if(canDestroyTrap && colliderObj.layer == Layers.Trap)
		{
			Trap trap = colliderObj.GetComponent<Trap>();

			if(trap != null)
				trap.GotDestroy();
		}
	}

	protected override void OnTriggerExit2D(Collider2D collider)
	{
		if((damageElement & DamageElements.SLOW) == 0)
			return;
        
		GameObject colliderObj = collider.gameObject;
		
		// Exit notices go to enemies, players and PlayerIgnore objects, but never to buildings.
		if(colliderObj.layer.Equals(Layers.Enemy) || 
		   colliderObj.layer.Equals(Layers.Player) ||
		   colliderObj.layer.Equals(Layers.PlayerIgnore))
		{
			Destructible destruct = Destructible.TryGetDestructible(colliderObj);
			
			if(destruct != null)
				destruct.GotTriggerOut(this);
		}
	}

	protected virtual void HitGround(GameObject collisionObject)
	{
		PlayHitEffect(0.5f);

		Object.Destroy(rootTransform.gameObject, 0.01f);
	}
}
