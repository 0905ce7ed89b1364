using System;
using UnityEngine;

/// <summary>
/// The one or two colours of a weapon or an enemy. A weapon hits an enemy for full damage when its
/// colours cover every colour of the enemy; otherwise DamageManager's reduced percentages apply.
/// </summary>
public class EquipmentColor : MonoBehaviour {

    public enum ColorType {
        None,
        NORMAL,
        Gray
    }

    /// <summary>
    /// How DamageManager shows a colour: its tint, hit effect, display name and (built at start) its
    /// rich-text tag.
    /// </summary>
    [Serializable]
    public class TintMapping {
        public ColorType colorType;
        public Color tint = Color.white;
        public GameObject hitFxPrefab;
        public string nameTextID;
        [NonSerialized]
        public string colorTag;
    }

    public ColorType colorType1 = ColorType.None;
    public ColorType colorType2 = ColorType.None;

    /// <summary>
    /// True when either colour is the given one.
    /// </summary>
    public bool Matches(ColorType colorType) {
        return colorType1 == colorType || colorType2 == colorType;
    }

    /// <summary>
    /// Percent of damage this (the enemy's) colours let through from a weapon of the given colours:
    /// 1 when every colour here is matched (or there is none), halfMatchingColorDamage when one of
    /// two is matched, nonMatchingColorDamage when none is.
    /// </summary>
    public float GetDamagePercent(ColorType weaponColor1, ColorType weaponColor2) {
        int colors = 0;
        int matched = 0;
        CountMatch(colorType1, weaponColor1, weaponColor2, ref colors, ref matched);
        CountMatch(colorType2, weaponColor1, weaponColor2, ref colors, ref matched);

        if (matched == colors) {
            return 1f;
        }
        DamageManager damageManager = Singleton<DamageManager>.Instance;
        return matched > 0 ? damageManager.halfMatchingColorDamage : damageManager.nonMatchingColorDamage;
    }

    protected static void CountMatch(ColorType color, ColorType weaponColor1, ColorType weaponColor2, ref int colors, ref int matched) {
        if (color == ColorType.None) {
            return;
        }
        colors++;
        if (color == weaponColor1 || color == weaponColor2) {
            matched++;
        }
    }

    /// <summary>
    /// Tint of the first colour here that the weapon does not match: the shield that took the hit.
    /// White when every colour is matched.
    /// </summary>
    public Color GetShieldTint(EquipmentColor weaponColor) {
        ColorType shield = ColorType.None;
        if (colorType1 != ColorType.None && !weaponColor.Matches(colorType1)) {
            shield = colorType1;
        } else if (colorType2 != ColorType.None && !weaponColor.Matches(colorType2)) {
            shield = colorType2;
        }
        return shield == ColorType.None ? Color.white : Singleton<DamageManager>.Instance.GetTintColor(shield);
    }
}
