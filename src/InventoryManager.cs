using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Resolves which weapon or skill to unlock or use based on the state of an Adventure/PlayerData.
/// </summary>
public class InventoryManager
{
    /// <summary>
    /// Lazily built by InitMaps from shared hero data and shop data; all three maps are filled
    /// together, and ResetMaps nulls them so the next lookup rebuilds.
    /// </summary>
    private static Dictionary<short, InventoryItem> _itemIDToDataMap;
    private static Dictionary<short, SkillData> _skillIDToDataMap;
    private static Dictionary<short, ShopItem> _shopItemIDToDataMap;


    #region Get Hero Save Data

    /// <summary>
    /// Gets the save data by the passed in hero type from the current game data.
    /// </summary>
    public static HeroSaveData GetHeroSaveData(HeroTypes heroType)
    {
        // Falls back to BART's save data when the requested hero has none, so callers get a
        // non-null result only as long as BART's data exists.
        GameData gameData = DataManager.Instance.currentGameData;
        HeroSaveData heroSaveData = gameData.TryGetHeroSaveData(heroType);
        if (heroSaveData == null)
        {
            Debug.LogWarning(heroType + " does not have save data. Defaulting to Bart's data.");
            heroSaveData = gameData.TryGetHeroSaveData(HeroTypes.BART);
        }
        return heroSaveData;
    }

    /// <summary>
    /// Get the itemID of weapon equipped for passed in heroType.
    /// </summary>
    public static short GetEquippedWeaponID(HeroTypes heroType)
    {
        HeroSaveData heroSaveData = GetHeroSaveData(heroType);
        return heroSaveData.equippedWeapon;
    }

    /// <summary>
    /// Sets the equipped weapon.
    /// </summary>
    public static void SetEquippedWeapon(HeroTypes heroType, short itemID)
    {
        HeroSaveData heroSaveData = GetHeroSaveData(heroType);
        heroSaveData.equippedWeapon = itemID;
    }

    #endregion


    #region Listing Weapons/Skills

    /// <summary>
    /// Gets the skill IDs which are unlocked, including temporary skills of the current level.
    /// </summary>
    public static List<short> GetUnlockedSkillIDs(HeroTypes heroType)
    {
        // powers for all heros is stored in gameData
        List<short> unlockedSkills = new List<short>(DataManager.Instance.currentGameData.unlockedSkills);

        // Add temporary (uncollected) items for last played hero
        if (LevelManager.S != null)
        {
            unlockedSkills.AddRange(LevelManager.S.temporarySkills.Where(s => !unlockedSkills.Contains(s)));
        }

        // Get only skillIDs for the currently selected hero
        List<short> heroSkills = HeroData.LoadHeroData(heroType).unlockableSkills;
        // Shared unlock list covers every hero, so it is narrowed to the skills this hero can
        // unlock.
        return unlockedSkills.FindAll(sID => heroSkills.Contains(sID));
    }

    /// <summary>
    /// Gets the weapon IDs which are unlocked.
    /// </summary>
    public static List<short> GetUnlockedWeaponIDs(HeroTypes heroType)
    {
        List<short> unlockedWeapons = DataManager.Instance.currentGameData.unlockedWeapons;
        List<short> heroWeapons = HeroData.LoadHeroData(heroType).unlockableWeapons;

        // find weapons that match the passed in type
        return unlockedWeapons.FindAll(id => heroWeapons.Contains(id));
    }

    #endregion

    #region Unlocking

    /// <summary>
    /// Returns true only when the skill was newly added; a duplicate id leaves the list unchanged
    /// and returns false.
    /// </summary>
    public static bool UnlockSkill(short skillID)
    {
        GameData gameData = DataManager.Instance.currentGameData;
        List<short> skills = gameData.unlockedSkills;
        // Older or fresh save data may have no list yet, so one is created and stored back on the
        // game data.
        if (skills == null)
        {
            skills = new List<short>();
            gameData.unlockedSkills = skills;
        }

        // don't add duplicates
        if (!skills.Contains(skillID))
        {
            skills.Add(skillID);
            return true;
        }

        return false;
    }

    public static bool UnlockWeapon(HeroTypes heroType, short weaponID)
    {
        HeroSaveData heroSaveData = GetHeroSaveData(heroType);
        return UnlockWeapon(heroSaveData, weaponID);
    }

    /// <summary>
    /// Returns true only on a first unlock; the auto-equip, secondary-unlock notice and hero
    /// refresh all run only in that case.
    /// </summary>
    public static bool UnlockWeapon(HeroSaveData heroSaveData, short weaponID)
    {
        GameData gameData = DataManager.Instance.currentGameData;
        List<short> weapons = gameData.unlockedWeapons;
        if (weapons == null)
        {
            weapons = new List<short>();
            gameData.unlockedWeapons = weapons;
        }

        // don't add duplicates
        if (!weapons.Contains(weaponID))
        {
            weapons.Add(weaponID);
            // Must run after the add so the next GetEquippableWeapons call rebuilds with the new
            // weapon included.
            ResetEquippableWeapons(); // re-calculate the equippable

            InventoryItem inventoryItem = GetItemIDToDataMap()[weaponID];
            // Assumes every weapon id maps to a WeaponData; the map lookup throws on an unknown
            // id.
            var weaponData = inventoryItem as WeaponData;

            // A new weapon that upgrades the currently equipped one replaces it; any other unlock
            // is reported as a secondary weapon.
            if (weaponData.upgradesFrom == heroSaveData.equippedWeapon)
            {
                // find out if instead of this new weapon adding to your arsenal, is it an upgrade of a weapon already
                // equipped? This is interesting because not every weapon is a straight path of improvements, and
                // there'd otherwise be no way to switch to an inferior weapon.
                heroSaveData.equippedWeapon = weaponID;
                Debug.Log(heroSaveData.heroType + " auto-equipped newly unlocked weapon, " + weaponData.displayName + "(" + weaponID + ")");
            }
            else
            {
                DataManager.Instance.OnSecondaryWeaponUnlocked();
                Debug.Log(heroSaveData.heroType + " unlocked new weapon, " + weaponData.displayName + "(" + weaponID + ")");
            }

            // immediately update current hero
            Hero hero = HeroManager.S.GetHero(heroSaveData.heroType);
            // The hero may not be spawned (for example outside a level), in which case only save
            // data changes.
            if (hero != null)
            {
                hero.InitializeWeapon();
            }
            return true;
        }

        return false;
    }
    #endregion unlocking


    #region ID Helpers
    /// <summary>
    /// Returns a number that isn't used for an item id. Useful for editor where we can't use Resources.
    /// </summary>
    public static short FindUnusedItemID()
    {
        List<short> idList = new List<short>(GetItemIDToDataMap().Keys);
        return FindUnusedID(idList);
    }

    /// <summary>
    /// Returns a number that isn't used for a skill id. Useful for editor where we can't use Resources.
    /// </summary>
    public static short FindUnusedSkillID()
    {
        List<short> idList = new List<short>(GetSkillIDToDataMap().Keys);
        return FindUnusedID(idList);
    }

    /// <summary>
    /// Returns a number that isn't used for a shop id. Useful for editor where we can't use Resources.
    /// </summary>
    public static short FindUnusedShopItemID()
    {
        List<short> idList = new List<short>(GetShopItemIDToDataMap().Keys);
        return FindUnusedID(idList);
    }

    /// <summary>
    /// Gets the an ID that isn't preventing from using by finding the first missing ID from 0.
    /// </summary>
    private static short FindUnusedID(List<short> idList)
    {
        // sort then subtract previousID from currentID to find gaps
        idList.Sort();

        int count = idList.Count;
        short lastID = count > 0 ? idList[count - 1] : (short)0;
        // The gap search runs only when the lowest id is not 1, or when there are more than two
        // ids and the span exceeds the count, which means at least one gap exists. Example: ids
        // 1,2,5 give span 4 > 3, so the loop returns 3. Otherwise the next id after the highest is
        // used, and an empty list gives 1.
        if ((count > 0 && idList[0] != 1) || (count > 2 && ((lastID - idList[0]) > count)))
        {
            short currID = 1;
            for (int i = 0; i < count; i++)
            {
                // Id 0 is skipped since it is never handed out; the search starts counting from 1.
                if (idList[i] == 0) continue;

                if (idList[i] != currID)
                {
                    Debug.Log("FindUnusedID found gap at " + currID);
                    return currID;
                }
                currID++;
            }
        }

        Debug.Log("FindUnusedID default to lastID+1: " + (lastID + 1));
        // Example: ids 1,2,3 have no gap, so 4 is returned.
        return (short)(lastID + 1);
    }
    #endregion



    /// <summary>
    /// Adds every shared skill without duplicates, then reinitializes every hero so the new skills
    /// take effect at once.
    /// </summary>
    public static void UnlockAllSkills()
    {
        DataManager dataManager = DataManager.Instance;
        List<short> unlockedSkills = dataManager.currentGameData.unlockedSkills;
        List<SkillData> allSkills = dataManager.sharedHeroData.skills;
        foreach (SkillData iData in allSkills)
        {
            if (!unlockedSkills.Contains(iData.id))
            {
                unlockedSkills.Add(iData.id);
            }
        }

        HeroManager heroManager = HeroManager.S;
        foreach (Hero hero in heroManager.heroes)
        {
            hero.InitializeSkills();
        }
    }

    /// <summary>
    /// Clears the equippable cache so the newly added weapons show up on the next query.
    /// </summary>
    public static void UnlockAllWeapons()
    {
        DataManager dataManager = DataManager.Instance;
        List<short> unlockedWeapons = dataManager.currentGameData.unlockedWeapons;
        List<InventoryItem> allWeapons = dataManager.sharedHeroData.weapons;
        foreach (InventoryItem iData in allWeapons)
        {
            if (!unlockedWeapons.Contains(iData.id))
            {
                unlockedWeapons.Add(iData.id);
            }
        }

        ResetEquippableWeapons();
    }



    #region Hero Inventory Management
    public static void ResetMaps()
    {
        _itemIDToDataMap = null;
        _skillIDToDataMap = null;
        _shopItemIDToDataMap = null;
    }

    /// <summary>
    /// Duplicate ids are logged and skipped, so the first entry in list order wins; null entries
    /// are ignored.
    /// </summary>
    private static void InitMaps()
    {
        _itemIDToDataMap = new Dictionary<short, InventoryItem>();
        _skillIDToDataMap = new Dictionary<short, SkillData>();
        _shopItemIDToDataMap = new Dictionary<short, ShopItem>();

        var sharedHeroData = SharedHeroData.GetReference();

        foreach (var iData in sharedHeroData.skills)
        {
            if (iData == null) continue;
            if (_skillIDToDataMap.ContainsKey(iData.id))
            {
                Debug.LogWarning("<color=red>Duplicate skillID " + iData.id + " used by " + iData.displayName + " and " +
                                 _skillIDToDataMap[iData.id].displayName + ". Please fix.</color>");
                continue;
            }

            _skillIDToDataMap.Add(iData.id, iData);
        }

        foreach (var iData in sharedHeroData.weapons)
        {
            if (iData == null) continue;
            if (_itemIDToDataMap.ContainsKey(iData.id))
            {
                Debug.LogWarning("<color=red>Duplicate itemID " + iData.id + " used by " + iData.displayName + " and " +
                                 _itemIDToDataMap[iData.id].displayName + ". Please fix.</color>");
                continue;
            }

            _itemIDToDataMap.Add(iData.id, iData);
        }

        ShopData shopData = ShopData.GetReference();
        // Shop data may be absent, which leaves the shop map empty rather than null.
        if (shopData != null)
        {
            var shops = shopData.shops;
            for (int i = 0; i < shops.Count; i++)
            {
                var shop = shops[i];
                if (shop == null || shop.itemsForSale.Count == 0) continue;

                for (int j = 0; j < shop.itemsForSale.Count; j++)
                {
                    var sData = shop.itemsForSale[j];
                    if (sData == null) continue;
                    if (_shopItemIDToDataMap.ContainsKey(sData.id))
                    {
                        Debug.LogWarning("<color=red>Duplicate shopItemID " + sData.id + " used by " + sData.GetDisplayName() +
                                         " and " + _shopItemIDToDataMap[sData.id].GetDisplayName() + ". Please fix.</color>");
                        continue;
                    }
                    _shopItemIDToDataMap.Add(sData.id, sData);
                }
            }
        }

    }

    /// <summary>
    /// Gets a dictionary with weapon itemID's as the key and the data object as the value.
    /// If the dictionaryr is not initialized, do so.
    /// </summary>
    public static Dictionary<short, InventoryItem> GetItemIDToDataMap()
    {
        if (_itemIDToDataMap == null)
        {
            InitMaps();
        }
        return _itemIDToDataMap;
    }

    /// <summary>
    /// Gets a dictionary with skill id's as the key and the data object as the value.
    /// If the dictionaryr is not initialized, do so.
    /// </summary>
    public static Dictionary<short, SkillData> GetSkillIDToDataMap()
    {
        if (_skillIDToDataMap == null)
        {
            InitMaps();
        }
        return _skillIDToDataMap;
    }

    public static Dictionary<short, ShopItem> GetShopItemIDToDataMap()
    {
        if (_shopItemIDToDataMap == null)
        {
            InitMaps();
        }
        return _shopItemIDToDataMap;
    }


    /// <summary>
    /// Filters sharedHeroData and unlocked heroData for weapons whos "upgradesFrom" value aren't used as a "upgradesTo" by another weapon.
    /// These weapons are the unlocked, equippable weapons.
    /// </summary>
    private static Dictionary<HeroTypes, List<WeaponData>> _heroTypeToEquippableWeaponMap;

    /// <summary>
    /// Called when a new weapon is unlocked. Causes the equippable weapon map to re-calculate when queried.
    /// </summary>
    public static void ResetEquippableWeapons()
    {
        // Clear rather than null, so the dictionary is kept and only the cached lists are dropped.
        if (_heroTypeToEquippableWeaponMap != null)
        {
            _heroTypeToEquippableWeaponMap.Clear();
        }
    }

    /// <summary>
    /// Gets a filtered list of weapons based on which weapons are equippable and unlocked in the Game Data.
    /// Filters sharedHeroData and unlocked heroData for weapons whos "upgradesFrom" value aren't used as a "upgradesTo" by another weapon.
    /// Stores the list as a dictionary by the hero type. This is useful for asking for specific characters (player or karma crew) equippable weapons.
    /// </summary>
    public static List<WeaponData> GetEquippableWeapons(HeroTypes heroType)
    {
        if (_heroTypeToEquippableWeaponMap == null)
        {
            _heroTypeToEquippableWeaponMap = new Dictionary<HeroTypes, List<WeaponData>>();
        }

        // used cached value if it is there
        if (_heroTypeToEquippableWeaponMap.ContainsKey(heroType))
        {
            return _heroTypeToEquippableWeaponMap[heroType];
        }

        // Every unlocked weapon starts in the list; earlier links of each upgrade chain are
        // removed next.
        List<short> unlockedWeaponIDs = GetUnlockedWeaponIDs(heroType);

        // get the unlocked weapons; go to shared data for static info
        List<WeaponData> equippableList = new List<WeaponData>();
        var itemIDToDataMap = GetItemIDToDataMap();

        int unlockedWeaponCount = unlockedWeaponIDs.Count;
        for (int i = 0; i < unlockedWeaponCount; i++)
        {
            WeaponData currWeapon = itemIDToDataMap[unlockedWeaponIDs[i]] as WeaponData;
            equippableList.Add(currWeapon);
        }

        // remove the weapons which have an upgrade
        for (int i = 0; i < equippableList.Count; i++)
        {
            WeaponData currWeapon = equippableList[i];
            // Id 0 means the weapon has no predecessor and starts its chain.
            if (currWeapon.upgradesFrom != 0)
            {
                var prevWeaponData = itemIDToDataMap[currWeapon.upgradesFrom] as WeaponData;
                RemoveBaseWeapons(prevWeaponData, equippableList, itemIDToDataMap);
                // Removal can shift earlier items, so the index is re-found for the current weapon
                // to keep the scan from skipping or repeating entries.
                i = equippableList.IndexOf(currWeapon);
            }
        }

        // cache the value for future use
        _heroTypeToEquippableWeaponMap.Add(heroType, equippableList);
        return equippableList;
    }

    /// <summary>
    /// Walks the upgradesFrom chain back to its start and removes every ancestor found in the list.
    /// Example: chain A to B to C removes A and B when C is unlocked.
    /// </summary>
    protected static void RemoveBaseWeapons(WeaponData weaponToRemove, List<WeaponData> weaponList,
        Dictionary<short, InventoryItem> itemIDToDataMap)
    {
        if (weaponToRemove.upgradesFrom != 0)
        {
            var prevWepaonData = itemIDToDataMap[weaponToRemove.upgradesFrom] as WeaponData;
            RemoveBaseWeapons(prevWepaonData, weaponList, itemIDToDataMap);
        }

        if (weaponList.Contains(weaponToRemove))
        {
            weaponList.Remove(weaponToRemove);
        }
    }

}
#endregion Hero Inventory Management
