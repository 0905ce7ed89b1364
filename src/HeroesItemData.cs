/*
 * Obsolete singleton that holds per-hero item, weapon, bag and shared item tables together with
 * each hero's selected slot numbers. Awake keeps the first instance across scene loads and numbers
 * the items. GetHeroItemSet turns a slot into an ItemSet, returning an empty one when the slot is
 * unset or the item is locked. AssignSelectedItem and SwitchSelectedItem edit the slot arrays and
 * then tell the hero to refresh the affected slots. Only BART and CLU are handled.
 */
using System;
using UnityEngine;

[Obsolete]
public class HeroesItemData : MonoBehaviour
{
    public static HeroesItemData S;
    public bool isTestMode = true;

    [Serializable]
    public class ItemSet
    {
        public bool isUnlocked;
        public GameObject item;
        public ItemCost cost;
        public ItemCost[] upgradeCost;
        public Sprite itemGUI; //temporarily
        public string itemName;
        public string itemDetail;
        public string itemState1;
        public string itemState2;
        
        public int itemMaxNumber;

        [HideInInspector]
        public int itemIndex;
        [HideInInspector]
        public int itemLevel;
        [HideInInspector]
        public bool isUpgradeAble;
    }

    /// <summary>
    /// Default length 12, which the shared-item offset in GetHeroItemSet relies on.
    /// </summary>
    public ItemSet[] bartItems = new ItemSet[12];
    public ItemSet[] cluItems = new ItemSet[12];

    public ItemSet[] bartWeapons = new ItemSet[4];
    public ItemSet[] cluWeapons = new ItemSet[4];

    public ItemSet[] bags = new ItemSet[4];

    public ItemSet[] shareItemSet = new ItemSet[4];

    /// <summary>
    /// One item number per slot; -1 means an empty slot, and numbers past the hero's own items
    /// point into shareItemSet.
    /// </summary>
    [HideInInspector]
    public int[] bartSelectedItems;
    [HideInInspector]
    public int[] cluSelectedItems;
    public int[] bartSelectedWeapons;
    [HideInInspector]
    public int[] cluSelectedWeapons;


    void Awake()
    {
        // A second copy destroys itself, and the first survives scene loads as S.
        if (FindObjectsOfType(GetType()).Length > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(this);
            S = this;
        }

        for (int i = 0; i < bartItems.Length; i++)
        {
            bartItems[i].itemIndex = i;
        }

        for(int i=0; i< cluItems.Length; i++)
        {
            cluItems[i].itemIndex = i;
        }
    }

    #region heo item methods
    //called from HeroUpgradeInventory, HeroUpgradeUpgrade, HeroUpgradeGetBlueprint
    //it's temporarily updated from hero inventory canvas UI
    public ItemSet GetHeroItemSet(HeroTypes hero, int selectedNum)
    {
        // For other hero types the method falls through to an empty ItemSet.
        if (hero == HeroTypes.BART)
        {
            int itemNum = -1;
            // A slot past the end of the array counts as empty (-1).
            if (selectedNum < bartSelectedItems.Length)
            {
                itemNum = bartSelectedItems[selectedNum];
            }

            if (itemNum == -1)
            {
                // An empty ItemSet, not null, stands for "nothing here", so callers get default
                // fields with isUnlocked false and item null.
                return new ItemSet();
            }
            //common items
            if (itemNum < bartItems.Length)
            {
                if (!bartItems[itemNum].isUnlocked)
                {
                    return new ItemSet();
                }
                return bartItems[itemNum];
            }
            else
            {
                if (!shareItemSet[itemNum - 12].isUnlocked)
                {
                    return new ItemSet();
                }
                return shareItemSet[itemNum - 12];
            }
        }
        else if (hero == HeroTypes.CLU)
        {
            int itemNum = -1;
            if (selectedNum < cluSelectedItems.Length)
            {
                itemNum = cluSelectedItems[selectedNum];
            }

            if (itemNum == -1)
            {
                return new ItemSet();
            }
            //common items
            if (itemNum < cluItems.Length)
            {
                if (!cluItems[itemNum].isUnlocked)
                {
                    return new ItemSet();
                }
                return cluItems[itemNum];
            }
            else
            {
                if (!shareItemSet[itemNum - 12].isUnlocked)
                {
                    return new ItemSet();
                }
                return shareItemSet[itemNum - 12];
            }
        }
        return new ItemSet();
    }

    /// <summary>
    /// For hero types other than BART and CLU, nothing changes.
    /// </summary>
    public void AssignSelectedItem(HeroTypes heroType, int slotNum, int itemNum)
    {
        Hero hero = HeroManager.S.GetHero(heroType);
        if (heroType == HeroTypes.BART) {
            bartSelectedItems[slotNum] = itemNum;
            // Update should be called after itemNum is updated
            hero.UpdateSelectedItem(slotNum);
        }
        else if (heroType == HeroTypes.CLU) {
            cluSelectedItems[slotNum] = itemNum;
            hero.UpdateSelectedItem(slotNum);
        }
    }

    public void SwitchSelectedItem(HeroTypes heroType, int firstSlotNum, int secondSlotNum)
    {
        Hero hero = HeroManager.S.GetHero(heroType);
        if (heroType == HeroTypes.BART)
        {
            // Swaps the two slot numbers, then refreshes both slots on the hero.
            int num = bartSelectedItems[firstSlotNum];
            bartSelectedItems[firstSlotNum] = bartSelectedItems[secondSlotNum];
            bartSelectedItems[secondSlotNum] = num;
            hero.UpdateSelectedItem(firstSlotNum);
            hero.UpdateSelectedItem(secondSlotNum);
        }
        else if (heroType == HeroTypes.CLU)
        {
            int num = cluSelectedItems[firstSlotNum];
            cluSelectedItems[firstSlotNum] = cluSelectedItems[secondSlotNum];
            cluSelectedItems[secondSlotNum] = num;
            hero.UpdateSelectedItem(firstSlotNum);
            hero.UpdateSelectedItem(secondSlotNum);
        }
    }

    //called from HeroUpgradeGetBlueprint, Hero
    public void GetBluePrint(HeroTypes hero, int itemNum, int itemLevel)
    {

    }

    public void ItemUpgrade(InventoryTypes itemType, int itemNum)
    {

    }
    #endregion
}
