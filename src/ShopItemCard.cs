/*
 * Represents one cell of the shop grid. SetShopItem stores the item and colour parameters, then
 * Refresh reads the current game data to set the owned, locked and base-weapon flags. Refresh also
 * picks the icon and label and sets the actual cost: the upgrade cost for a skill with an upgrade
 * available, otherwise the item's required items. It fills the item_name and item_cost dialogue
 * variables as well. SetSelected colours the card from those flags, and ShowDescription either
 * plays the Locked line or hands the item and cost to the menu. TryPurchaseItem relies on Refresh
 * having set the cost; it checks availability and resources, applies the purchase, then deducts
 * every cost entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ShopItemCard : MonoBehaviour
{
    public Image icon;
    public Image cardBG;
    public Image labelBackdrop;
    public Text label;

    public Sprite lockedSprite;

    private ShopUI _shopUI;
    private ShopItem _shopItem;
    private List<ItemCost> _actualCost;

    public bool isAlreadyOwned
    {
        get { return _isAlreadyOwned; }
    }

    private bool _isBaseWeaponUnlocked = false;
    private bool _isAlreadyOwned = false;
    /// <summary>
    /// Starts true and stays so until Refresh reads the game data for an item.
    /// </summary>
    private bool _isLocked = true;

    private ItemCardParams _itemCardParams;

    /// <summary>
    /// Reused across refreshes: Refresh clears and refills it, and the menu passes it to the
    /// dialogue helper as string replacements for the purchase prompt.
    /// </summary>
    private Dictionary<string, string> _dialogueVariables = new Dictionary<string, string>();



    public void SetShopItem(ShopUI shopUI, ShopItem shopItem,
        ItemCardParams itemCardParams)
    {    
        _shopUI = shopUI;
        _shopItem = shopItem;
        _itemCardParams = itemCardParams;

        Refresh();
    }

    public bool IsEmpty()
    {
        return (_shopItem == null);
    }

    public bool IsAvailable()
    {
        // All four conditions must hold; an owned, locked or base-locked item cannot be bought.
        return ((_shopItem != null) && !_isLocked && !_isAlreadyOwned && _isBaseWeaponUnlocked);
    }

    public void SetSelected(bool isSelected)
    {
        if (isSelected)
        {
            label.color = _itemCardParams.selectedTextColor;
            cardBG.color = _itemCardParams.selectedBgColor;
            labelBackdrop.color = _itemCardParams.selectedBgColor;
        }
        else if (_isLocked || IsEmpty())
        {
            label.color = _itemCardParams.lockedTextColor;
            cardBG.color = _itemCardParams.lockedBgColor;
            labelBackdrop.color = _itemCardParams.lockedBgColor;
        }
        else if (_isAlreadyOwned)
        {
            label.color = _itemCardParams.lockedTextColor;
            cardBG.color = _itemCardParams.lockedBgColor;
            labelBackdrop.color = _itemCardParams.lockedBgColor;
        }
        else
        {
            label.color = _itemCardParams.defaultTextColor;
            cardBG.color = _itemCardParams.defaultBgColor;
            labelBackdrop.color = _itemCardParams.defaultBgColor;
        }
    }

    public void ShowDescription(ShopItemMenu itemMenu)
    {
        // A card that is locked, or whose base weapon is missing, plays the Locked line instead of
        // its description. An unlocked card with no item shows nothing.
        if (_isLocked || !_isBaseWeaponUnlocked)
        {
            _shopUI.shopDialogueHelper.SetDialogueEntryID(ShopDialogueEntryID.Locked);
        }
        else if (_shopItem != null)
        {
            itemMenu.ShowItemDescription(_shopItem, _actualCost);
        }        
    }

    public void Refresh()
    {
        DataManager dm = DataManager.Instance;

        // If the data is not ready, the card keeps its previous flags, icon, label and cost.
        if (dm == null || dm.currentGameData == null)
        {
            Debug.LogWarning(this + " Refresh(): DataManager is not init yet");
            return;
        }

        bool isValidItem = _shopItem != null;
        icon.enabled = isValidItem;
        label.enabled = isValidItem;

        // For an empty card, the icon and label are hidden, and the flags and _actualCost keep
        // whatever values they had before.
        if (!isValidItem)
        {
            return;
        }

        GameData data = dm.currentGameData;

        _isAlreadyOwned = data.IsShopItemAlreadyOwned(_shopItem);
        _isLocked = data.IsShopItemLocked(_shopItem);
        _isBaseWeaponUnlocked = true;

        if (_shopItem is ShopWeapon)
        {
            WeaponData weaponData = _shopItem.GetItemData() as WeaponData;

            // A positive upgradesFrom names the weapon this one upgrades from, and the card only
            // becomes available once that id is in unlockedWeapons.
            if (weaponData != null && weaponData.upgradesFrom > 0)
            {
                _isBaseWeaponUnlocked = data.unlockedWeapons.Contains(weaponData.upgradesFrom);

                if (!_isBaseWeaponUnlocked)
                {
                    Debug.LogWarning(_shopItem.GetDisplayName() + "(" + weaponData.prefab.name + ") is purchaseable but base weapon hasn't been purchased yet; hiding name");
                }
            }
        }

        icon.sprite = _isLocked ? lockedSprite : _shopItem.GetSprite();
        icon.color = _isLocked ? _itemCardParams.lockedBgColor : Color.white;

        // Only the buyable branch below sets the cost again, so owned or locked cards keep null;
        // TryPurchaseItem checks IsAvailable before it reads the cost.
        _actualCost = null; //clear old actual cost

        {
            DialogController dc = DialogController.S;

            if (_isAlreadyOwned)
            {
                label.text = dc.GetLocalizedText(_shopUI.soldTextID);
            }
            else if (_isLocked || !_isBaseWeaponUnlocked)
            {
                label.text = dc.GetLocalizedText(_shopUI.lockedTextID);
            }
            else
            {
            ShopSkill skill = _shopItem as ShopSkill;
            if (skill != null && skill.IsUpgradeAvailable())
            {
                        _actualCost = skill.GetUpgradeCost();
            }
            else
            {
                _actualCost = _shopItem.requiredItems;
            }

            int chipCost = 0;
            string costTextID = _shopUI.chipCostTextID;

            // Only the first cost entry drives the label and the cost text. For example, with
            // costs [RP 30, …] the rpCostTextID format gets 30; an empty list gives chipCost 0 and
            // the chip format.
            if (_actualCost.Count > 0)
            {
                ItemCost cost = _actualCost[0];
                chipCost = cost.itemCostAmount;

                if (cost.itemCostType == ResourceTypes.RP)
                {
                    costTextID = _shopUI.rpCostTextID;
                }
            }

            string costString = string.Format(dc.GetLocalizedText(costTextID), chipCost);

            int nextUpgradeLevel = _shopItem.GetNextUpgradeLevel();

            // An upgradeable item shows its next level, e.g. "LV2"; otherwise the label reads Buy
            // when the first cost is positive, or Free when it is zero.
            if (nextUpgradeLevel > 0)
            {
                label.text = "LV" + nextUpgradeLevel;
            }
            else
            {
                label.text = dc.GetLocalizedText(chipCost > 0 ? _shopUI.buyTextID : _shopUI.freeTextID);
            }

            _dialogueVariables.Clear();
            _dialogueVariables.Add("item_name", _shopItem.GetDisplayName());
            _dialogueVariables.Add("item_cost", costString);
        }
    }

    }

    public Dictionary<string, string> GetDialogueVariables()
    {
        return _dialogueVariables;
    }
    
    public bool TryPurchaseItem()
    {
        if (!IsAvailable())
        {
            return false;
        }

        // CheckItemCost already alerts once per short resource; this adds an alert for the first
        // cost's type.
        if (!CheckItemCost())
        {
            GUIDisplayManager.S.ShowNoResourceAlert(_actualCost[0].itemCostType);
            return false;
        }

        GUIDebugMenuManager.LogColor("green", "Purchased " + _shopItem.GetDisplayName() + ", lvl " + _shopItem.GetNextUpgradeLevel());

        //Applies item effects (owned weapons, key items...)
        GameData data = DataManager.Instance.currentGameData;
        // The purchase is applied before any resources are deducted.
        _shopItem.Purchase(data);

        GameManager gm = GameManager.S;

        int numCosts = _actualCost.Count;

        // Every cost entry is taken off through a negative amount, e.g. a 50-chip cost calls
        // AddResourceAmount with -50.
        for (int i = 0; i < numCosts; i++)
        {
            ItemCost cost = _actualCost[i];
            gm.AddResourceAmount(cost.itemCostType, -cost.itemCostAmount);
        }

        //Delay waits a frame to update Metrics checks after new data is applied
        GameManager.S.DelayOneFrame(Singleton<MetricsManager>.Instance.CheckPurchaseCount);

        return true;
    }

    /// <summary>
    /// Checks every entry rather than stopping at the first shortfall, so each missing resource is
    /// logged and alerted; returns false if there is no DataManager.
    /// </summary>
    private bool CheckItemCost()
    {
        DataManager data = DataManager.Instance;

        if (data == null)
        {
            Debug.LogWarning("dataManager is null");
            return false;
        }

        bool hasEnough = true;

        int numCosts = _actualCost.Count;

        for (int i = 0; i < numCosts; i++)
        {

            ItemCost cost = _actualCost[i];
            int currAmount = data.GetResourceAmount(cost.itemCostType);

            if (currAmount < cost.itemCostAmount)
            {
                hasEnough = false;

                Debug.Log(_shopItem.GetDisplayName() + ": Need "
                  + cost.itemCostAmount + " " + cost.itemCostType
                  + ", have " + currAmount);

                if (GUIDisplayManager.S != null)
                {
                    GUIDisplayManager.S.ShowNoResourceAlert(cost.itemCostType);
                }
            }
        }

        return hasEnough;
    }
}
