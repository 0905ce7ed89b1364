using UnityEngine;

/// <summary>
/// Obsolete entity data holder; it only stores drop percentages, resource visuals, max HP and
/// damage color settings.
/// </summary>
[System.Obsolete]
public class DestructibleEntity : Destructible
{
    /// <summary> If this destructible is a dialog trigger, it auto-triggers dialogs after certain days.</summary>
    public bool isDialogTrigger;

    /// <summary> Drop resource on destruction</summary>
    public float r_offensePercentage;
    /// <summary> A <GameObject> representing resource that floats upwards when the entity is destroyed</summary>
    public GameObject resourceBloom;
    public float r_defensePercentage;
    /// <summary> A <GameObject> representing __mana resources that float upwards when the entity is destroyed</summary>
    public GameObject resourceMana;
    public float r_healthPercentage;
    /// <summary> A <GameObject> representing _health_ resources that float upwards when the entity is destroyed</summary>
    public GameObject resourceHealth;

    /// <summary> The max HP of this entity </summary>
    public int maxHP = 10;

    /// <summary> the duration of the entity changing to damage color</summary>
    public float changeColor_duration;
    /// <summary> The <b>color</b> taken on to represent the entity taking damage</summary>
    public Color damageColor;

}
