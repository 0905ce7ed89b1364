using System;

/// <summary>
/// Extra effects of a hit; flags.
/// </summary>
[Flags]
public enum DamageTypes
{
    DAMAGE_STUN = 1,
    DAMAGE_KNOCKBACK = 2
}
