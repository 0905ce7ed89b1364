/*
 * Holds the field layout of an inventory menu and a helper that fills one hero's weapon button,
 * skill slots and a fixed grid of scroll-area buttons from InventoryManager and HeroData. The grid
 * is a window onto the hero's unlocked skills or weapons: currRowIdx and currColIdx give the
 * window offset. The Show methods refill the grid from that offset and record how far it may
 * scroll. MoveScrollArea either moves to a neighbouring button or shifts the window and refills
 * it. Changes are flagged on the helper and pushed to the Hero only by ApplyChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// OBSOLETE!!! Use <see cref="EquipmentUI"/> instead!!!
/// </summary>
[Obsolete("Use EquipmentUI instead")]
public class MenuInventory : Menu {
	
	public static MenuInventory S;

    [Serializable]
    public struct ButtonInventoryRow {
        public List<ButtonInventory> buttons;
    }

    [Serializable]
    public struct HeroInventoryUI {
        public ButtonInventory weaponButton;
        public ButtonInventory[] skillButtons;
        public GameObject scrollArea;
        public List<ButtonInventoryRow> scrollAreaButtonRows;
        public bool isScrollVertical;
        public TextMesh selectedName;
        public TextMesh selectedDescription;
    }

	public const int kMaxNumControllers = 2;
	/// <summary>
	/// Half-transparent black, used to dim scroll buttons holding a skill already in a slot or the
	/// equipped weapon.
	/// </summary>
	public static Color kGreyoutColor = new Color(0, 0, 0, 0.5f);
    public ButtonInventory[] bartItems = new ButtonInventory[12];
    public ButtonInventory[] bartSets = new ButtonInventory[4];
    public ButtonInventory[] cluItems = new ButtonInventory[12];
    public ButtonInventory[] cluSets = new ButtonInventory[4];
    public ButtonInventory[] shareItems = new ButtonInventory[4];
	public bool isUpdated = false;
	public TextMesh[] scrapAmount = new TextMesh[4];
	public Transform[] itemHighlight;

    public HeroInventoryUI bartInventoryUI;
    public HeroInventoryUI cluInventoryUI;

    public List<ButtonInventoryRow> slotButtonGrid;
    public Renderer refDescriptionWidth;
}

[Obsolete("Use EquipmentUI instead")]
public class MenuInventoryHeroHelper {
    public HeroTypes heroType;
    public bool isWeaponChanged;
    public bool isSkillChanged;
    public MenuInventory.HeroInventoryUI inventoryUI;

    private Hero _hero;
    private HeroData _heroData;
    /// <summary>
    /// Visible grid size, taken from the serialized rows in the constructor.
    /// </summary>
    private int numRows;
    private int numCols;
    /// <summary>
    /// Scroll offset of the visible window, in rows for a vertical area and in columns for a
    /// horizontal one.
    /// </summary>
    private int currRowIdx;
    private int currColIdx;
    /// <summary>
    /// Scroll limits, set by the Show methods from the number of unlocked entries; MoveScrollArea
    /// relies on them, so a Show method must run first.
    /// </summary>
    private int maxNumRows;
    private int maxNumCols;

    public MenuInventoryHeroHelper(HeroTypes heroType, MenuInventory.HeroInventoryUI inventoryUI) {
        this.heroType = heroType;
        this.inventoryUI = inventoryUI;
        this.numRows = inventoryUI.scrollAreaButtonRows.Count;
        // The column count comes from the first row, so every row is expected to hold the same
        // number of buttons and there must be at least one row.
        this.numCols = inventoryUI.scrollAreaButtonRows[0].buttons.Count;
        this.currRowIdx = 0;
        this.currColIdx = 0;
    }

    public Hero GetHero() {
        // The hero is looked up once and cached; an unsupported type logs an error and leaves it
        // null, so the next call tries again.
        if (_hero == null) {
            switch (heroType) {
                case HeroTypes.BART:
                    _hero = HeroManager.S.GetHero(HeroTypes.BART);
                    break;
                case HeroTypes.CLU:
                    _hero = HeroManager.S.GetHero(HeroTypes.CLU);
                    break;
                default:
                    Debug.LogError("Unsupported HeroType: " + heroType + "(Morgan fix this!)");
                    break;
            }
        }
        return _hero;
    }
    public HeroData GetHeroData() {
        // Hero data is loaded on first use and reused afterwards.
        if (_heroData == null) {
            _heroData = HeroData.LoadHeroData(heroType);
        }
        return _heroData;
    }
    public void ApplyChanges() {
        // Each flag is cleared after its reinitialise call, so repeated calls do nothing until
        // another change is flagged.
        if (isWeaponChanged) {
            GetHero().InitializeWeapon();
            isWeaponChanged = false;
        }
        if (isSkillChanged) {
            GetHero().InitializeSkills();
            isSkillChanged = false;
        }
    }
    public void UpdateWeaponButton() {
        var button = inventoryUI.weaponButton;
        var id = InventoryManager.GetEquippedWeaponID(heroType);
        // The equipped ID is looked up directly in the item map; a null entry clears the button's
        // data and sprite.
        var data = InventoryManager.GetItemIDToDataMap()[id];
        if (data != null) {
            button.data = data;
            button.spriteRender.sprite = data.sprite;
            // The data is cast with as, so a non-weapon item passes null.
            UpdateNumSkillSlotsToMatchWeapon(data as WeaponData);
        } else {
            button.data = null;
            button.spriteRender.sprite = null;
        }
        button.heroType = heroType;
    }
    public void UpdateNumSkillSlotsToMatchWeapon(WeaponData weaponData) {
        var skillButtons = inventoryUI.skillButtons;
        int length = skillButtons.Length;
        // Every skill button is turned on, whatever weapon is passed.
        for (int i = 0; i < length; i++) {
            skillButtons[i].gameObject.SetActive(true);
        }
    }
    public void UpdateSkillSlots() {
        var skillButtons = inventoryUI.skillButtons;
        var unlockedSkillIDs = GetHeroData().unlockableSkills;
        var skillIDToData = InventoryManager.GetSkillIDToDataMap();
        for (int i = 0; i < skillButtons.Length; i++) {
            var button = skillButtons[i];
            // Skill buttons take unlockable skills in list order; buttons past the end of the list
            // get null data and no sprite.
            var skillData = (i < unlockedSkillIDs.Count) ? skillIDToData[unlockedSkillIDs[i]] : null;
            button.heroType = heroType;
            button.data = skillData;
            button.spriteRender.sprite = (skillData != null) ? skillData.sprite : null;
        }
    }
    public void ShowSkillsInScrollArea() {
        // Reads the cached _hero directly, so GetHero must have been called before this.
        var unlockedSkillIDs = InventoryManager.GetUnlockedSkillIDs(_hero.GetHeroType());
        // If the first grid button already holds a skill, the area is already showing skills and
        // its scroll offset is kept; otherwise the offset resets to the top-left.
        bool isDefault = inventoryUI.scrollAreaButtonRows[0].buttons[0].data is SkillData;
        if (!isDefault) {
            this.currRowIdx = 0;
            this.currColIdx = 0;
        }
        if (inventoryUI.isScrollVertical) {
            // Vertical areas fill row by row from the first visible row. Example: 4 columns and 10
            // skills give maxNumRows = ceil(10/4) = 3; with currRowIdx 1 the grid starts at skill
            // 4, and slots past skill 9 stay empty.
            int skillIndex = this.currRowIdx * numCols;
            maxNumCols = this.numCols;
            maxNumRows = Mathf.CeilToInt(unlockedSkillIDs.Count / (float)numCols);
            for (int rowIdx = 0; rowIdx < this.numRows; rowIdx++) {
                var ownButtonList = inventoryUI.scrollAreaButtonRows[rowIdx].buttons;
                for (int colIdx = 0; colIdx < this.numCols; colIdx++) {
                    SetScrollButtonSkill(ownButtonList[colIdx], skillIndex, unlockedSkillIDs);
                    skillIndex++;
                }
            }
        } else {
            // Horizontal areas fill column by column from the first visible column, so maxNumCols
            // counts the columns the whole list needs.
            int skillIndex = this.currColIdx * numRows;
            maxNumRows = this.numRows;
            maxNumCols = Mathf.CeilToInt(unlockedSkillIDs.Count / (float)numRows);
            for (int colIdx = 0; colIdx < this.numCols; colIdx++) {
                for (int rowIdx = 0; rowIdx < this.numRows; rowIdx++) {
                    var button = inventoryUI.scrollAreaButtonRows[rowIdx].buttons[colIdx];
                    SetScrollButtonSkill(button, skillIndex, unlockedSkillIDs);
                    skillIndex++;
                }
            }
        }
    }
    private void SetScrollButtonSkill(ButtonInventory button, int skillIdx, List<short> unlockedSkillIDs) {
        SkillData data = null;
        // Indices past the unlocked list leave the button empty.
        if (skillIdx < unlockedSkillIDs.Count) {
            var id = unlockedSkillIDs[skillIdx];
            data = InventoryManager.GetSkillIDToDataMap()[id];
        }
        button.heroType = heroType;
        button.data = data;
        if (data != null) {
            button.spriteRender.sprite = data.sprite;
            // A skill already placed in a skill slot is dimmed, and the rest stay white.
            bool hideHighlight = inventoryUI.skillButtons.Any(b => b.data == data);
            button.spriteRender.color = hideHighlight ? MenuInventory.kGreyoutColor : Color.white;
        } else {
            button.spriteRender.sprite = null;
        }
    }
    public void ShowWeaponsInScrollArea() {
        var saveData = InventoryManager.GetHeroSaveData(heroType);
        var equippedID = saveData.equippedWeapon;
        var unlockedIDs = InventoryManager.GetUnlockedWeaponIDs(heroType);
        // Same rule as for skills: the offset is kept only if the area already shows weapons.
        bool isDefault = inventoryUI.scrollAreaButtonRows[0].buttons[0].data is WeaponData;
        if (!isDefault) {
            this.currRowIdx = 0;
            this.currColIdx = 0;
        }
        if (inventoryUI.isScrollVertical) {
            int weaponIndex = this.currRowIdx * numCols;
            maxNumCols = this.numCols;
            maxNumRows = Mathf.CeilToInt(unlockedIDs.Count / (float)numCols);
            for (int rowIdx = 0; rowIdx < this.numRows; rowIdx++) {
                var ownButtonList = inventoryUI.scrollAreaButtonRows[rowIdx].buttons;
                for (int colIdx = 0; colIdx < this.numCols; colIdx++) {
                    SetScrollButtonWeapon(ownButtonList[colIdx], weaponIndex, unlockedIDs, equippedID);
                    weaponIndex++;
                }
            }
        } else {
            int weaponIndex = this.currColIdx * numRows;
            maxNumRows = this.numRows;
            maxNumCols = Mathf.CeilToInt(unlockedIDs.Count / (float)numRows);
            for (int colIdx = 0; colIdx < this.numCols; colIdx++) {
                for (int rowIdx = 0; rowIdx < this.numRows; rowIdx++) {
                    var button = inventoryUI.scrollAreaButtonRows[rowIdx].buttons[colIdx];
                    SetScrollButtonWeapon(button, weaponIndex, unlockedIDs, equippedID);
                    weaponIndex++;
                }
            }
        }
    }
    private void SetScrollButtonWeapon(ButtonInventory button, int weaponIdx, List<short> unlockedIDs, short equippedID) {
        InventoryItem data = null;
        if (weaponIdx < unlockedIDs.Count) {
            var id = unlockedIDs[weaponIdx];
            data = InventoryManager.GetItemIDToDataMap()[id];
        }
        button.heroType = heroType;
        button.data = data;
        if (data != null) {
            button.spriteRender.sprite = data.sprite;
            // The equipped weapon is dimmed to mark it among the unlocked ones.
            bool isEquipped = equippedID == data.id;
            button.spriteRender.color = isEquipped ? MenuInventory.kGreyoutColor : Color.white;
        } else {
            button.spriteRender.sprite = null;
        }
    }

    /// <summary>
    /// Returns the button reached by moving moveOffset, as (column, row), from currentButton within
    /// the visible grid. When the move leaves the grid but stays within the scroll limits, the
    /// window shifts one step, the grid is refilled with the current button's kind of data, and
    /// currentButton itself is returned, now showing new content. Null means the move would leave
    /// the content or currentButton is not in the grid.
    /// </summary>
    public ButtonInventory MoveScrollArea(Vector2 moveOffset, ButtonInventory currentButton) {
        var currentButtonIndex = Vector2.zero;
        // If currentButton is in current scroll area, update current button to the one moved to.
        for (int rowIdx = 0; rowIdx < numRows; rowIdx++) {
            var ownButtonList = inventoryUI.scrollAreaButtonRows[rowIdx].buttons;
            int colIdx = ownButtonList.IndexOf(currentButton);
            if (colIdx > -1) {
                currentButtonIndex = new Vector2(colIdx, rowIdx);
                var toIndex = currentButtonIndex + moveOffset;

                // The target in whole-list coordinates, used to check the scroll limits.
                var toRealIndex = toIndex;
                toRealIndex.x += currColIdx;
                toRealIndex.y += currRowIdx;

                if (toIndex.x > -1 && toIndex.x < numCols && toIndex.y > -1 && toIndex.y < numRows) {
                    return inventoryUI.scrollAreaButtonRows[(int)toIndex.y].buttons[(int)toIndex.x];
                } else if (toRealIndex.x >= maxNumCols || toRealIndex.x < 0 || toRealIndex.y >= maxNumRows || toRealIndex.y < 0) {
                    return null;
                } else {
                    // Horizontal overflow is checked before vertical, and only one step is taken
                    // even if both overflow. Example: 2 visible rows, maxNumRows 3, currRowIdx 0,
                    // button in row 1 moved by (0,1): target row 2 is outside the grid but real
                    // row 2 is below 3, so currRowIdx becomes 1.
                    if(toIndex.x >= numCols) {
                        currColIdx++;
                    } else if(toIndex.x < 0) {
                        currColIdx--;
                    } else if(toIndex.y >= numRows) {
                        currRowIdx++;
                    } else if(toIndex.y < 0) {
                        currRowIdx--;
                    }
                    // The refill kind follows the current button's data, so a button holding no
                    // data refills with weapons.
                    if (currentButton.data is SkillData) {
                        ShowSkillsInScrollArea();
                    } else {
                        ShowWeaponsInScrollArea();
                    }
                    return currentButton;
                }
            }
        }
        return null;
    }
    public ButtonInventory TryFindScrollAreaButtonWithData(ScriptableObject data) {
        // The first grid button is the fallback both for null data and when no visible button
        // holds the data; only the window currently shown is searched.
        var defaultButton = inventoryUI.scrollAreaButtonRows[0].buttons[0];
        if (data == null) return defaultButton;

        for (int rowIdx = 0; rowIdx < numRows; rowIdx++) {
            var ownButtonList = inventoryUI.scrollAreaButtonRows[rowIdx].buttons;
            var found = ownButtonList.Find(b => b.data == data);
            if (found != null) return found;
        }

        return defaultButton;
    }
}
