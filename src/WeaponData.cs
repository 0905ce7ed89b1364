using UnityEngine;

/// <summary>
/// Data container for a weapon. Includes cost and limit. 
/// See also InventoryManager.
/// </summary>
public class WeaponData : InventoryItem
{
    /// <summary>
    /// The weapon/entity to be spawned. If no prefab, this weapon is not a spell item it is an inhert attack done by the hero.
    /// </summary>
    public GameObject prefab;


    [LocalizedTextID]
	public string specialTextID;

    [LocalizedTextID]
    public string rangeTextID;

    [WeaponID]
    public short upgradesFrom;

    /// <summary>
    /// -1 means not yet computed; the level is cached after the first call.
    /// </summary>
    private int _level = -1;

    public override string GetEditorName()
    {
        return prefab != null ? prefab.name : displayName;
    }

    public int GetLevel()
    {
        if(_level < 0)
        {
            // Level is one more than the predecessor's. Example: a chain of three weapons gives
            // levels 1, 2 and 3. A missing or non-weapon predecessor counts as level 1.
            if(upgradesFrom > 0)
	        {
                var itemIDToDataMap = InventoryManager.GetItemIDToDataMap();
                if(!itemIDToDataMap.ContainsKey(upgradesFrom))
                {
                    Debug.LogWarning(displayName + ": currWeapon.upgradesFrom " + upgradesFrom + ", does not exist");
                    _level = 1;
                    return _level;
                }

                WeaponData weaponData = itemIDToDataMap[upgradesFrom] as WeaponData;
                if(weaponData == null)
                {
                    Debug.LogWarning(displayName + ": currWeapon.upgradesFrom " + upgradesFrom + ", not a weapon ID");
                    _level = 1;
                    return _level;
                }

                _level = weaponData.GetLevel() + 1;
	        }
	        else
	        {
		        _level = 1;
	        }
        }

        return _level;
    }
}
