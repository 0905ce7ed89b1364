using UnityEngine;

/// <summary>
/// Obsolete; it only adds the color used while the Sniper Eye skill is active.
/// </summary>
[System.Obsolete("Use DestructibleWeapon instead")]
public class DestructibleWeaponCluRifle : DestructibleWeapon {

	/// <summary>The color for the player to use when the Sniper Eye skill is active.</summary>
	public Color fullChargeColor;

}
