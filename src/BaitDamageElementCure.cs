using UnityEngine;

/// <summary>
/// Deprecated. Holds the damage element type this bait cures.
/// </summary>
[System.Obsolete]
public class BaitDamageElementCure : MonoBehaviour
{
    /// <summary>
    /// Nothing in this class reads cureType. It only holds the serialized value.
    /// </summary>
    public DamageElements cureType;
}
