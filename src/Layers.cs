/*
 * Caches Unity layer indices, looked up by name, and bitmasks built from them, all as static
 * fields. Init must run before any field is read. Until then every index is 0 and every mask is
 * empty, so IsMatch returns false for any layer.
 */
using UnityEngine;

public class Layers {
	public static int Default;
	public static int Player;
	public static int Enemy;
	public static int EnemyIgnore;
	public static int EnemyOnly;
	public static int EnemyWeapon;
	public static int Building;
	public static int BuildingIgnore;
	public static int Ground;
	public static int Environment;
	public static int Platform;
	public static int HeroObstacle;
	public static int IgnoreCollider;
	public static int IgnoreRaycast;
	public static int BuildingPlatform;
	public static int Trap;
	public static int PlayerIgnore;
	public static int PlayerTrigger;
	public static int PlayerWeapon;
	public static int Projectile;
	public static int Resource;

	public static LayerMask DropPlatformMask;
	public static LayerMask GroundMask;
	public static LayerMask EnemyOffensiveKnockbackMask;
	public static LayerMask PlatformMask;
	public static LayerMask PortalMask;
	public static LayerMask ViewBlockingMask;
	public static LayerMask ResourceMineMask;
	
	/// <summary>
	/// NameToLayer returns -1 for a name the project does not define. C# shifts use only the low
	/// five bits of the count, so 1 &lt;&lt; -1 is 1 &lt;&lt; 31, and a mask built from a missing
	/// layer gets bit 31 set.
	/// </summary>
	public static void Init() {
		Default = LayerMask.NameToLayer("Default");
		Player = LayerMask.NameToLayer("Player");
		Enemy = LayerMask.NameToLayer("Enemy");
		EnemyIgnore = LayerMask.NameToLayer("EnemyIgnore");
		EnemyOnly = LayerMask.NameToLayer("EnemyOnly");
		EnemyWeapon = LayerMask.NameToLayer("EnemyWeapon");
		Building = LayerMask.NameToLayer("Building");
		BuildingIgnore = LayerMask.NameToLayer("BuildingIgnore");
		Ground = LayerMask.NameToLayer("Ground");
		Environment = LayerMask.NameToLayer("Environment");
		Platform = LayerMask.NameToLayer("Platform");
		HeroObstacle = LayerMask.NameToLayer("HeroObstacle");
		IgnoreCollider = LayerMask.NameToLayer("IgnoreCollider");
		// Unity's built-in layer name has a space, unlike the field name.
		IgnoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
		BuildingPlatform = LayerMask.NameToLayer("BuildingPlatform");
		Trap = LayerMask.NameToLayer("Trap");
		PlayerIgnore = LayerMask.NameToLayer("PlayerIgnore");
		PlayerTrigger = LayerMask.NameToLayer("PlayerTrigger");
		PlayerWeapon = LayerMask.NameToLayer("PlayerWeapon");
		Projectile = LayerMask.NameToLayer("Projectile");
		Resource = LayerMask.NameToLayer("Resource");

		// Each term sets bit n for layer n. If Building were 8 and Player 9, those two terms alone
		// would give 0x300. Masks are computed only here, so they must be rebuilt if an index
		// changes.
		DropPlatformMask = (1 << Building) | (1 << Player) | (1 << Enemy) | (1 << PlayerWeapon);
		GroundMask = (1 << Ground) | (1 << Environment) | (1 << Platform);
		EnemyOffensiveKnockbackMask = (1 << Building) | (1 << EnemyOnly);
		PlatformMask = (1 << Platform) | (1 << BuildingPlatform);
		// Default is layer 0, so this mask has only bit 0 set.
		PortalMask = (1 << Default);
		ViewBlockingMask = (1 << Ground) | (1 << Environment);
		ResourceMineMask = (1 << Resource) | (1 << Environment);
	}









	/// <summary>
	/// Shift binds tighter than &amp;, so this reads (1 &lt;&lt; layer) &amp; mask, with the
	/// LayerMask converted to int. For layer 3 and mask 0b1010, 8 &amp; 10 is 8, so the result is
	/// true.
	/// </summary>
	public static bool IsMatch(int layer, LayerMask mask) {
		return (1 << layer & mask) != 0;
	}
}
