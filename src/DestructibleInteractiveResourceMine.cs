/*
 * A resource mine that breaks in one hit from a weapon flagged oneHitResourceMines. It does this
 * by marking the weapon instant-death around the base hit handling, and it calls MineBreak on its
 * ResourceBoulderFadeinType when HP reaches zero.
 */
using UnityEngine;

public class DestructibleInteractiveResourceMine : DestructibleInteractiveWithResource {

    public ResourceBoulderFadeinType resourceBase;

    public override void GotTriggerin (DestructibleDamage dd)
	{
		if (isBeenInteractive)
		{
			return;
		}

        DestructibleWeapon weapon = dd as DestructibleWeapon;
        if (weapon != null && weapon.oneHitResourceMines)
		{
			bool wasInstantDeath = weapon.isInstantDeath;
			weapon.isInstantDeath = true;
			
			base.GotTriggerin (dd);
			
			// The weapon's own flag is restored so its other hits are not affected.
			weapon.isInstantDeath = wasInstantDeath;
		}
		else
		{
			base.GotTriggerin (dd);
		}
    }

    protected override void CheckDie()
    {
        if (health.currHP <= 0 && !isDie)
        {
            // Runs before base.CheckDie sets isDie, which keeps later calls from breaking the mine
            // again.
            resourceBase.MineBreak();
        }

        base.CheckDie();
    }
}
