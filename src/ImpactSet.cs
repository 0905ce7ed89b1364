using UnityEngine;

/// <summary>
/// The hit a hero takes: damage, knockback force and effects.
/// </summary>
public class ImpactSet
{
    public int damage;
    public Vector2 force;
    public DamageTypes damageEffect;
    public bool instantDeath;
    public bool canbeBlocked;
}
