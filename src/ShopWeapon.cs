using UnityEngine;
using System.Collections.Generic;

public class ShopWeapon : ShopItem 
{
	[WeaponID]
	public short		weaponID;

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
					if(loadedHero.unlockableWeapons.Contains(weaponID))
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
			if(_cachedItemData == null && weaponID != InventoryItem.noID)
			{
				_cachedItemData = InventoryManager.GetItemIDToDataMap()[weaponID];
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

	public override int GetNextUpgradeLevel()
	{
		WeaponData weaponData = GetItemData() as WeaponData;
		return weaponData.GetLevel();
	}

	public override void Purchase(GameData currentGameData)
	{
		#if UNITY_EDITOR
		if(Application.isPlaying)
		#endif
		InventoryManager.UnlockWeapon(GetHeroData().heroType, GetItemData().id);
			
		base.Purchase(currentGameData);
	}
}
