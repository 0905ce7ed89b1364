/*
 * Collects tag strings as constants so code spells each tag one way. Each value matches its field
 * name.
 */
using UnityEngine;

public class Tag {
	/// <summary>
	/// Each value must match a tag defined in the Unity project. CompareTag against an undefined
	/// tag logs an error.
	/// </summary>
	public const string Boulder = "Boulder";
	public const string BuildArea = "BuildArea";
	public const string CantBuildArea = "CantBuildArea";
	public const string DiagonalPlatform = "DiagonalPlatform";
	public const string Dirt = "Dirt";
	public const string Enemy = "Enemy";
	public const string EnemyWeapon = "EnemyWeapon";
	public const string Fire = "Fire";
	public const string Flesh = "Flesh";
	public const string Grass = "Grass";
	public const string Grenade = "Grenade";
	public const string Ground = "Ground";
	public const string Hard = "Hard";
	public const string Hazard = "Hazard";
	public const string HeroTrigger = "HeroTrigger";
	public const string Ignore = "Ignore";
	/// <summary>
	/// MainCamera and Untagged are Unity's built-in tags.
	/// </summary>
	public const string MainCamera = "MainCamera";
	public const string Metal = "Metal";
	public const string MovingPlatform = "MovingPlatform";
	public const string Player = "Player";
	public const string Resource = "Resource";
	public const string Soft = "Soft";
	public const string SpeedPlatform = "SpeedPlatform";
	public const string Untagged = "Untagged";
}
