using System.Collections.Generic;

/// <summary>
/// Base pickup data for permanent collectibles, e.g., power-ups that buff the hero.
/// Skills are always associted with a certain hero. Karma brother skills are defined in 
/// their scene (KarmaSubAbility), whereas hero specific skills are defined in Resources.
/// </summary>
public abstract class SkillData : InventoryItem
{
	/// <summary>
	/// Costs to unlock this skill; fusion items with an empty list take their cost from their
	/// recipe.
	/// </summary>
	public List<ItemCost> requiredItems = new List<ItemCost>();

	public override string GetEditorName()
	{
		return "[Skill] " + displayName;
	}

}
