using UnityEngine;

/// <summary>
/// Permanent SKills that unlock sub-abilities of heroAbility. These are defined 
/// in the level.
/// </summary>
public class SubAbilitySkill : SkillData
{
	/// <summary>
	/// Set by the KarmaSubAbility. There is always a heroAbility
	/// that can be associated with a singe sub-ability.
	/// </summary>
	[HideInInspector]
	public BaseHeroAbility heroAbility; // base class for hero-based abilities
}
