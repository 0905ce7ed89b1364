/*
 * Defines serializable groups of FMOD event paths for impact sounds, one group per attack type and
 * one per landing item size, each split by surface material.
 */
using UnityEngine;
using System;
using FMODUnity;
using FMOD.Studio;
using Rewired;

[Serializable]
public class ImpactAttackSFX {
    public ImpactAttackType attackType;
    /// <summary>
    /// Each default is an FMOD event path, and EventRef lets the inspector pick a different event
    /// per entry.
    /// </summary>
    [EventRef] public string generalSoft = "event:/impact/attack_bullet_soft";
    [EventRef] public string generalHard = "event:/impact/attack_bullet_hard";
    [EventRef] public string metal = "event:/impact/attack_bullet_metal";
    [EventRef] public string flesh = "event:/impact/attack_bullet_flesh";
}

[Serializable]
public class ItemLandingSFX {
    public ImpactAttackSize itemSize;
    [EventRef] public string generalSoft = "event:/impact/item_small_soft";
    [EventRef] public string generalHard = "event:/impact/item_small_hard";
    [EventRef] public string metal = "event:/impact/item_small_metal";
}
