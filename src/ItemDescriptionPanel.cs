using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel describing the selected item: name, icon, cost, and either its description or its stats
/// (the special and range texts of weapons and placed items). ToggleMode switches between the two
/// when the item has stats.
/// </summary>
public class ItemDescriptionPanel : MonoBehaviour
{
    public enum Mode
    {
        Description,
        Stats
    }

    public Text nameText;
    public Text descriptionText;
    public Text statsText;
    public Image icon;
    // One icon and amount per cost; entries beyond the item's costs are hidden.
    public List<Image> costIcons;
    public List<Text> costTexts;

    Mode _currMode = Mode.Description;

    public Mode currMode
    {
        get { return _currMode; }
    }

    public void SetMode(Mode mode)
    {
        _currMode = mode;
        descriptionText.gameObject.SetActive(mode == Mode.Description);
        statsText.gameObject.SetActive(mode == Mode.Stats);
    }

    /// <summary>
    /// Items without stats stay on their description.
    /// </summary>
    public void ToggleMode()
    {
        if (_currMode == Mode.Stats)
        {
            SetMode(Mode.Description);
        }
        else if (HasStatsToToggle())
        {
            SetMode(Mode.Stats);
        }
    }

    public bool HasStatsToToggle()
    {
        return !string.IsNullOrEmpty(statsText.text);
    }

    public void SetShopItem(ShopItem item, List<ItemCost> costs)
    {
        SetItem(item.GetDisplayName(), item.GetDescription(), item.GetItemData(), item.GetSprite(), costs);
    }

    /// <summary>
    /// An equipped or owned item: no cost is shown. A null item clears the panel.
    /// </summary>
    public void SetEquipment(InventoryItem itemData)
    {
        if (itemData == null)
        {
            Clear();
            return;
        }
        SetItem(itemData.GetDisplayName(), itemData.GetDescription(), itemData, itemData.sprite, null);
    }

    void SetItem(string displayName, string description, InventoryItem itemData, Sprite sprite, List<ItemCost> costs)
    {
        nameText.text = displayName;
        descriptionText.text = description;
        statsText.text = GetStatsText(itemData);
        icon.sprite = sprite;
        SetCosts(costs);

        if (_currMode == Mode.Stats && !HasStatsToToggle())
        {
            SetMode(Mode.Description);
        }
    }

    public void Clear()
    {
        nameText.text = string.Empty;
        descriptionText.text = string.Empty;
        statsText.text = string.Empty;
        icon.sprite = null;
        SetCosts(null);
        SetMode(Mode.Description);
    }

    void SetCosts(List<ItemCost> costs)
    {
        int numCosts = costs != null ? costs.Count : 0;
        for (int i = 0; i < costIcons.Count; i++)
        {
            bool isUsed = i < numCosts;
            if (isUsed)
            {
                ItemCost cost = costs[i];
                costIcons[i].sprite = MenuManager.S.GetSpriteForResourceType(cost.itemCostType);
                costTexts[i].text = cost.itemCostAmount.ToString();
            }
            costIcons[i].gameObject.SetActive(isUsed);
            costTexts[i].gameObject.SetActive(isUsed);
        }
    }

    /// <summary>
    /// The item's localized special and range texts, one a line; empty when it has neither.
    /// </summary>
    string GetStatsText(InventoryItem itemData)
    {
        string specialTextID = null;
        string rangeTextID = null;

        WeaponData weaponData = itemData as WeaponData;
        PlaceItemSkill placeItemSkill = itemData as PlaceItemSkill;
        if (weaponData != null)
        {
            specialTextID = weaponData.specialTextID;
            rangeTextID = weaponData.rangeTextID;
        }
        else if (placeItemSkill != null)
        {
            specialTextID = placeItemSkill.specialTextID;
        }

        DialogController dc = DialogController.S;
        string stats = string.Empty;
        if (!string.IsNullOrEmpty(specialTextID))
        {
            stats = dc.GetLocalizedText(specialTextID);
        }
        if (!string.IsNullOrEmpty(rangeTextID))
        {
            stats += (stats.Length > 0 ? "\n" : string.Empty) + dc.GetLocalizedText(rangeTextID);
        }
        return stats;
    }
}
