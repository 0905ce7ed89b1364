using System;

/// <summary>
/// Kinds of weapon a hit comes from; flags, so a target can accept several. ALL has every bit
/// set.
/// </summary>
[Flags]
public enum WeaponTypes
{
    NONE = 0,
    MELEE = 1,
    LASER = 2,
    HAMMER = 4,
    ALL = -1
}
