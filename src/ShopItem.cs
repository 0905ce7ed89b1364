using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for shop entries. Overrides of Purchase must call base so the item id gets recorded.
/// </summary>
public abstract class ShopItem : ScriptableObject
{
	[ValidateID]
	public short 				id = (short)0;
	public List<ItemCost> 		requiredItems;
	[AreaLevelID]
	public AreaLevelID			unlockLevel;

	/// <summary>
	/// These caches are not written to the asset, so subclasses refill them lazily at runtime.
	/// </summary>
	[System.NonSerialized]
	protected HeroData 			_cachedHeroData;
	[System.NonSerialized] 
	protected InventoryItem 	_cachedItemData = null;

	public virtual HeroData GetHeroData()
	{
		return _cachedHeroData;
	}

	public virtual InventoryItem GetItemData()
	{
		return _cachedItemData;
	}

	public virtual string GetDisplayName()
	{
		return string.Empty;
	}

	public virtual string GetEditorName()
	{
		InventoryItem itemData = GetItemData();
		if(itemData != null)
			return itemData.GetEditorName();

		// When there is no item data, the type name is used so the entry still has a label.
		return this.GetType().ToString();
	}

	public virtual string GetDescription()
	{
		InventoryItem itemData = GetItemData();
		if(itemData != null)
			return itemData.GetDescription();
		return null;
	}

	public virtual Sprite GetSprite()
	{
		return null;
	}

	/// <summary>
	/// Gets the next upgrade level of this ShopItem(if the item is upgradeable). 
	/// If the ShopItem is not upgradeable, it returns -1.
	/// </summary>
	/// <returns>The next upgrade level.</returns>
	public virtual int GetNextUpgradeLevel()
	{
		return -1;
	}

	/// <summary>
	/// Purchase the item this ShopItem points to and record it as purchased.
	/// </summary>
	/// <param name="currentGameData">Current game data.</param>
	public virtual void Purchase(GameData currentGameData)
	{
		// The id is stored once, even for items bought repeatedly.
		if(!currentGameData.purchasedShopItems.Contains(id))
		{
			currentGameData.purchasedShopItems.Add(id);
		}
	}
}
