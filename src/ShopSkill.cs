using UnityEngine;
using System.Collections.Generic;

public class ShopSkill : ShopItem 
{
	[SkillID]
	public short		skillID;
	public ItemCost		baseUpgradeCost;

	public override HeroData GetHeroData()
	{
		#if UNITY_EDITOR
		if(Application.isPlaying)
		{
		#endif
			if(_cachedHeroData == null)
			{
				List<HeroSaveData> heroSaveDataList = DataManager.Instance.currentGameData.heroSaveDatas;
        		foreach(HeroSaveData heroSaveData in heroSaveDataList)
        		{
					HeroData loadedHero = HeroData.LoadHeroData(heroSaveData.heroType);
					if(loadedHero.unlockableSkills.Contains(skillID))
					{
						// Found it
						_cachedHeroData = loadedHero;
						break;
					}
        		}
			}
			return _cachedHeroData;
		#if UNITY_EDITOR
		}
		else
		{
			return null;
		}	
		#endif
	}

	public override InventoryItem GetItemData()
	{
		#if UNITY_EDITOR
		if(Application.isPlaying)
		{
		#endif
			if(_cachedItemData == null && skillID != InventoryItem.noID)
			{
				_cachedItemData = InventoryManager.GetSkillIDToDataMap()[skillID];
			}
			return _cachedItemData;
		#if UNITY_EDITOR
		}
		else
		{
			return null;
		}	
		#endif
	}

	public override string GetDisplayName()
	{
		InventoryItem itemData = GetItemData();
		if(itemData != null)
			return itemData.GetDisplayName();
		return string.Empty;
	}

	public override Sprite GetSprite()
	{
		return GetItemData().sprite;
	}

	public bool IsUpgradeable()
	{
		return GetItemData() is PlaceItemSkill;
	}

	public bool IsUpgradeAvailable()
	{
		PlaceItemSkill placeItemSkillData = GetItemData() as PlaceItemSkill;
		return IsUpgradeable() && placeItemSkillData.GetItemLevel() < GameManager.S.maxItemLevel;
	}

	public override int GetNextUpgradeLevel()
	{
		PlaceItemSkill placeItemSkillData = GetItemData() as PlaceItemSkill;
		return Mathf.Min(placeItemSkillData.GetItemLevel() + 1, GameManager.S.maxItemLevel);
	}


	public List<ItemCost>	GetUpgradeCost()
	{
		PlaceItemSkill placeItemSkillData = GetItemData() as PlaceItemSkill;
		int currItemLevel = placeItemSkillData.GetItemLevel();
		if(currItemLevel < 1)
		{
			return requiredItems;
		}
		else
		{
			float itemUpgradeCostMultiplier = Mathf.Pow(GameManager.S.itemUpgradeCostIncrease, currItemLevel - 1);
			List<ItemCost> costList = new List<ItemCost>();
			ItemCost cost;
			cost = new ItemCost();
			cost.itemCostType = baseUpgradeCost.itemCostType;
			cost.itemCostAmount = Mathf.CeilToInt(itemUpgradeCostMultiplier * baseUpgradeCost.itemCostAmount);
			costList.Add(cost);
			return costList;
		}
	}

	public override void Purchase(GameData currentGameData)
	{
		bool isUpgradeable = this.IsUpgradeable();
		#if UNITY_EDITOR
		if(Application.isPlaying)
		#endif
		if(!currentGameData.unlockedSkills.Contains(skillID))
        {
            InventoryManager.UnlockSkill(skillID);
        }
		else if(isUpgradeable)
		{
			int nextLvl = GetNextUpgradeLevel();
			List<ItemSkillData> upgradedItemList = currentGameData.upgradedItems;
			ItemSkillData savedItemSkillData = upgradedItemList.Find(delegate(ItemSkillData item)
			{
				return item.skillID == skillID;
			});
			if(savedItemSkillData == null)
			{
				savedItemSkillData = new ItemSkillData();
				savedItemSkillData.skillID = skillID;
				upgradedItemList.Add(savedItemSkillData);
			}

			savedItemSkillData.level = nextLvl;
		}

		#if UNITY_EDITOR
		if(Application.isPlaying)
		{
		#endif
		// Reinitialize all the skills
		HeroData heroData = GetHeroData();
		if(heroData != null)
		{
			Hero hero = HeroManager.S.GetHero(heroData.heroType);
			if(hero != null)
			{
				hero.InitializeSkills();
			}
		}
		#if UNITY_EDITOR
		}
		#endif

		base.Purchase(currentGameData);
	}
}
