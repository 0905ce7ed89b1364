/*
 * Inspector-editable parameter sets for status effects. The base holds element, trigger tag,
 * effects, impact sound, rate, duration and tint. FireStatusEffect adds periodic damage values,
 * and SlowStatusEffect adds speed multipliers.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseStatusEffect
{
    public DamageElements element;
    public string triggerTag;

    public GameObject targetFxPrefab;
    public GameObject projectileFxPrefab;

    [FMODUnity.EventRef]
    public string impactSFX;

    /// <summary>
    /// The Range attribute limits the inspector value to between 0 and 1.
    /// </summary>
    [Range(0.0f, 1f)]
    public float effectRate = 1f;

    public float duration = 1f;
    
    public Color tintColor = Color.clear;
}

[Serializable]
public class FireStatusEffect : BaseStatusEffect
{
    public int damage;
    public float damageFrequency;
    public int heroDamage = 2;
}

[Serializable]
public class SlowStatusEffect : BaseStatusEffect
{
    public float moveSpeedMultiplier = 0.4f;
    public float jumpSpeedMultiplier = 0.4f;
}
