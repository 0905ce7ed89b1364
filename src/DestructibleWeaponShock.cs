/*
 * Acts only on Enemy-layer objects that have a destructible: it plays a hit effect, applies damage
 * through GotTriggerin, then has the snare attack that object. The base hit handling, hit counts
 * included, is skipped.
 */
using UnityEngine;

public class DestructibleWeaponShock : DestructibleWeapon
{
    public TrapShock snare;


    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        GameObject colObj = collider.gameObject;

        if (colObj.layer == Layers.Enemy)
        {
            Destructible destructible = Destructible.TryGetDestructible(colObj);
            if (destructible != null)
            {
                PlayHitEffect(.5f);

                if (destructible != null)
                {
                    destructible.GotTriggerin(this);
                }

                snare.Attack(colObj);
            }
        }
    }


}
