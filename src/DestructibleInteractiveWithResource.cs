/*
 * A destructible that, on death, either recycles itself in place or is destroyed. When a
 * FlowerBase and a ResourceManager both exist, death only marks it dead and plays the die effect.
 * Start only looks up the FlowerBase and does not call base.Start.
 */
using UnityEngine;

public class DestructibleInteractiveWithResource : DestructibleInteractive {

	public Collider2D objectTrigger;
	public FlowerBase flowerBase;

	public bool isPoolObject = true;

    protected override void Start() 
	{
        if (flowerBase == null)
        {
            flowerBase = GetComponent<FlowerBase>();
        }
	}
	
    protected override void CheckDie() 
	{
        if (isDie)
        {
            return;
        }

        if (health.currHP <= 0 && !isDie)
        {
            isDie = true;
			PlayDieEffect (3f);

			if (flowerBase == null || Singleton<ResourceManager>.Instance == null)
			{
				if (isPoolObject)
				{
					// A pooled object is reset after 0.5 seconds rather than destroyed.
					Invoke("ResetPoolObject", 0.5f);
				}
				else
				{
	            	StartCoroutine(DoDestroy(objectRoot));
				}
			}

		}
	}
	
	public virtual void ResetPoolObject()
	{
		// The trigger is off while HP and sprites are restored, then turned back on.
		objectTrigger.enabled = false;

		health.SetHP (health.maxHP);

		if (isWithBuildingParts)
		{
			spritePartSet.UpdatePartSprites(1f);
		}

		isDie = false;

		objectTrigger.enabled = true;
	}
	
}
