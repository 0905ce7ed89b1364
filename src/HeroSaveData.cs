using System;

/// <summary>
/// What a save keeps for each hero.
/// </summary>
[Serializable]
public class HeroSaveData
{
	public HeroTypes heroType;
	[WeaponID]
	public short equippedWeapon;

	public HeroSaveData()
	{
	}

	public HeroSaveData(HeroSaveData source)
	{
		heroType = source.heroType;
		equippedWeapon = source.equippedWeapon;
	}
}
