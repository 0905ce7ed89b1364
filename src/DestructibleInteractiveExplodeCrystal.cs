/*
 * When HP reaches zero and the object is not yet dead, it calls the InteractiveEnergyCrystal on
 * the same object instead of the base death handling.
 */
using UnityEngine;

public class DestructibleInteractiveExplodeCrystal : DestructibleInteractive, IInteractive
{
    public DestructibleInteractiveExplodeCrystal() { }

    protected override void CheckDie()
    {
        if (health.currHP <= 0 && !isDie)
        {
            GetComponent<InteractiveEnergyCrystal>().ExternalInteractive();
        }
    }
}
