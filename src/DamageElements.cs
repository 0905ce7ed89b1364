using System;

/// <summary>
/// Elements a hit can carry; flags, so one value may hold several and matching tests bits.
/// </summary>
[Flags]
public enum DamageElements
{
    NONE = 0,
    FIRE = 1,
    ICE = 2,
    SLOW = 4,
    POISON = 8,
    WIND = 16
}
