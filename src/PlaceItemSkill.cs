/*
 * A placeable-item skill. It supplies the prefab to spawn, with a runtime override taking
 * priority, and the item's level from the current game data. It also computes a fusion cost by
 * walking the recipe's ingredient skills and summing their required items by cost type.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaceItemSkill : SkillData
{
    public GameObject itemPrefab;
    public int itemLimit;

    [LocalizedTextID]
    public string specialTextID;

    [SkillID]
    public short[] fusionRecipe;

    public float fusionDuration = 1f;
    /// <summary>
    /// Not serialized, so the cache starts null on each load and is never saved into the asset.
    /// </summary>
    [System.NonSerialized]
    private List<ItemCost> _fusionCost;
    /// <summary>
    /// Gets the fusion cost of the recipe.
    /// </summary>
    public List<ItemCost> GetFusionCost()
    {
        // Only the first two recipe entries are read. With fewer than two, nothing is built and
        // the method returns the cache as it stands, which is null until it is first built.
        if (fusionRecipe.Length > 1)
        {
            // The cache is rebuilt whenever it is empty, for example when no ingredient
            // contributed any required items.
            if (_fusionCost == null || _fusionCost.Count == 0)
            {
                var skillIDToDataMap = InventoryManager.GetSkillIDToDataMap();

                PlaceItemSkill itemSkill1 = skillIDToDataMap[fusionRecipe[0]] as PlaceItemSkill;
                PlaceItemSkill itemSkill2 = skillIDToDataMap[fusionRecipe[1]] as PlaceItemSkill;

                _fusionCost = new List<ItemCost>();

                AddCostRecursive(_fusionCost, itemSkill1, this);
                AddCostRecursive(_fusionCost, itemSkill2, this);
            }
        }

        return _fusionCost;
    }

    private static void AddCostRecursive(List<ItemCost> costList, PlaceItemSkill itemSkill, PlaceItemSkill check)
    {
        // Stops when an ingredient is the skill being costed, so a recipe that leads back to
        // itself ends instead of recursing forever.
        if (itemSkill == check)
        {
            Debug.LogWarning("AddCostRecursive: stopping to prevent infinite recursion " + check.displayName);
            return;
        }

        // An ingredient with its own required items contributes those, and its recipe is not
        // followed; only an ingredient without them is broken down further.
        if (itemSkill.requiredItems.Count > 0)
        {
            foreach (ItemCost cost in itemSkill.requiredItems)
            {
                int index = costList.FindIndex(ic => ic.itemCostType == cost.itemCostType);
                // Amounts of the same cost type merge into one entry: ingredients needing 3 and 2
                // of one type give a single entry of 5.
                if (index > -1)
                {
                    // Reads, changes and writes back the element, which stores the sum whether
                    // ItemCost is a value type or a reference type.
                    ItemCost tempCost = costList[index];
                    tempCost.itemCostAmount += cost.itemCostAmount;
                    costList[index] = tempCost;
                }
                else
                {
                    costList.Add(cost);
                }
            }
        }
        else if (itemSkill.fusionRecipe.Length > 1)
        {
            // recursion!
            var skillIDToDataMap = InventoryManager.GetSkillIDToDataMap();

            PlaceItemSkill itemSkill1 = skillIDToDataMap[itemSkill.fusionRecipe[0]] as PlaceItemSkill;
            PlaceItemSkill itemSkill2 = skillIDToDataMap[itemSkill.fusionRecipe[1]] as PlaceItemSkill;

            AddCostRecursive(costList, itemSkill1, check);
            AddCostRecursive(costList, itemSkill2, check);
        }
    }

    /// <summary>
    /// Not serialized, so an override set at runtime is not saved with the asset.
    /// </summary>
    [System.NonSerialized]
    private GameObject _prefabOverride;
    public void SetPrefabOverride(GameObject prefabOverride)
    {
        _prefabOverride = prefabOverride;
    }

    public GameObject GetPrefab()
    {
        return _prefabOverride != null ? _prefabOverride : itemPrefab;
    }

    public override string GetEditorName()
    {
        return itemPrefab != null ? itemPrefab.name : displayName;
    }

    /// <summary>
    /// Uses the level from an upgraded-item record when one exists; otherwise returns 1 if the
    /// skill is unlocked and 0 if not.
    /// </summary>
    public int GetItemLevel()
    {
        GameData gameData = DataManager.Instance.currentGameData;
        ItemSkillData itemSkillData = gameData.upgradedItems.Find(item => item.skillID == id);
        if (itemSkillData != null)
        {
            return itemSkillData.level;
        }

        return gameData.unlockedSkills.Contains(id) ? 1 : 0;
    }
}
