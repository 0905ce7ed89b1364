/*
 * Relays collision damage to a connected destructible enemy: contacts from Enemy-layer objects
 * that carry a DestructibleDamage pass its damage on, and all other contacts are ignored.
 */
using System;
using UnityEngine;

[Obsolete]
public class DestructiblePetrifyEnemy : DestructibleHealth
{
    public DestructibleEnemy connectDestructibleEnemy;
    
    #region MonoBehaviour
    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject hitObject = collision.gameObject;
        if (hitObject.layer == Layers.Enemy)
        {
            DestructibleDamage destructible = Destructible.TryGetDestructible(hitObject) as DestructibleDamage;
            if (destructible == null) { return; }

            dmgTaken = destructible.GetDamage();
            connectDestructibleEnemy.TakeDamage(dmgTaken, null);
        }
    }
    #endregion
}
