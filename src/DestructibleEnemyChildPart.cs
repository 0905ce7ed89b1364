/*
 * Holds a parent-part reference and vulnerability settings for a deprecated destructible enemy
 * sub-part.
 */
using UnityEngine;

[System.Obsolete("Use Destructible.collidableSubobjects instead")]
public class DestructibleEnemyChildPart : DestructibleEnemy
{
    public DestructibleEnemy parentPart;

    public bool isVulnerablePart;
    [HideInInspector]
    public DamageTypes vulnerableDamage;
}
