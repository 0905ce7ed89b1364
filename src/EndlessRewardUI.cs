/*
 * Presents a grid of reward cards and lets the player at index 0 move a highlight over it, then
 * hands the highlighted card to its UnlockAndEquipItem. Init builds the grid once from the
 * placeholders under cardAnchor. The locked-reward cache built by InitRewardChoices is shared by
 * CanShow and Show until Close clears it, so each showing re-reads the save data. Show fills each
 * row for one hero with a random item skill, a random weapon and a weighted pick from what
 * remains, then opens the menu. Update ignores input for one second after enabling, then either
 * confirms or moves the cursor without wrapping.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// UI window for selecting endless mode rewards
/// </summary>
public class EndlessRewardUI : MonoBehaviour
{
    /// <summary>
    /// Template card: it stays where it is in the grid and is cloned to fill every other
    /// placeholder child of cardAnchor.
    /// </summary>
    public RewardItemCard itemCard0;

    public Text descriptionText;
    public Color descriptionBoldColor;
    public Transform cardAnchor;
    public Color cardUnselectedColor;

    /// <summary>
    /// Init divides the child count by this, so 6 children and 2 rows give 3 columns; cards past
    /// numRows × numCols are never selected.
    /// </summary>
    public int numRows = 2;

    /// <summary>
    /// Relative odds used by GetWeightedRandomReward for the third card of each row; a category
    /// only counts while it has candidates.
    /// </summary>
    public float weaponWeight = 2.0f;
    public float itemWeight = 2.0f;
    public float passiveWeight = 1.0f;

    /// <summary>
    /// Cards in row-major order after sorting by position; null until Init runs, which is how Start
    /// and PopulateRewardChoices tell whether Init has run.
    /// </summary>
    private List<RewardItemCard> _cards;
    private int numCols;

    /// <summary>
    /// Cursor as (column, row), where row 0 holds the cards with the lowest y.
    /// </summary>
    private Vector2 highlightPos;
    private RewardItemCard _selectedCard;
    private Color cardSelectedColor;

    /// <summary>
    /// Bold color as #RRGGBB, spliced into descriptions by UpdateDescription.
    /// </summary>
    private string _descriptionBoldColorHex;
    /// <summary>
    /// Unscaled time of the last enable; Update ignores input for one second after it.
    /// </summary>
    private float startTime;

    private Action _closeCallback;

    /// <summary>
    /// Locked rewards per hero type; null means not yet built. InitRewardChoices builds them,
    /// CanShow and the Populate methods read them, and Close resets them.
    /// </summary>
    private Dictionary<HeroTypes, List<InventoryItem>> _lockedWeapons;
    private Dictionary<HeroTypes, List<SkillData>> _lockedPassiveSkills;
    private Dictionary<HeroTypes, List<PlaceItemSkill>> _lockedItemSkills;

    void Start()
    {
        if (_cards == null)
        {
            Init();
        }
    }

    protected void Init()
    {
        // childCount is read before any clones are parented to cardAnchor, so the loop visits only
        // the original placeholders.
        int childCount = cardAnchor.childCount;
        _cards = new List<RewardItemCard>(childCount);

        numCols = childCount / numRows;

        for (var i = 0; i < childCount; i++)
        {
            Transform child = cardAnchor.GetChild(i);
            RewardItemCard cardComponent;

            if (child == itemCard0.transform)
            {
                // we don't need to instantiate the item card -- just use the one we already have serialized
                cardComponent = itemCard0;
                // It starts as the selected card, so its current background color is kept as the
                // highlight color.
                _selectedCard = cardComponent;
                cardSelectedColor = cardComponent.cardBgImage.color;
            }
            else
            {
                GameObject equipmentCardGO = Instantiate(itemCard0.gameObject);
                equipmentCardGO.name = itemCard0.name + i;
                // SetParent with false keeps local values, so copying the placeholder's
                // localPosition puts the clone exactly where the placeholder was; the placeholder
                // is then hidden.
                equipmentCardGO.transform.SetParent(cardAnchor, false);
                equipmentCardGO.transform.localPosition = child.localPosition;
                child.gameObject.SetActive(false);

                cardComponent = equipmentCardGO.GetComponent<RewardItemCard>();
                cardComponent.cardBgImage.color = cardUnselectedColor;
            }
            _cards.Add(cardComponent);
        }
        // Sorting makes list order match the grid: with 3 columns, indexes 0 to 2 are the lowest
        // row, left to right.
        _cards.Sort(CompareCardsByPos);

        // Channels are scaled to 0 to 255 and truncated, e.g. (1, 0.5, 0) gives #FF7F00.
        _descriptionBoldColorHex = string.Format("#{0:X2}{1:X2}{2:X2}",
                (int)(255 * descriptionBoldColor.r),
                (int)(255 * descriptionBoldColor.g),
                (int)(255 * descriptionBoldColor.b));

        // Starts the cursor at the left card of the row with the largest y.
        SelectCard(new Vector2(0, numRows - 1));
    }

    protected int CompareCardsByPos(RewardItemCard card0, RewardItemCard card1)
    {
        // lower y value comes first
        // break ties based on x position
        Vector2 pos0 = card0.transform.position;
        Vector2 pos1 = card1.transform.position;
        // allow some epsilon of error in case the cards weren't perfectly aligned
        if (Mathf.Abs(pos0.y - pos1.y) > 0.1f)
        {
            return pos0.y.CompareTo(pos1.y);
        }
        else
        {
            return pos0.x.CompareTo(pos1.x);
        }
    }

    /// <summary>
    /// Return true if the player is able to select an item
    /// </summary>
    public bool CanShow()
    {
        // Builds the cache on first use and leaves it in place, so a later Show reuses it. The
        // count covers every locked entry, without the prerequisite and fusion checks applied when
        // cards are filled.
        if (_lockedWeapons == null)
        {
            InitRewardChoices();
        }
        foreach (var heroType in _lockedWeapons.Keys)
        {
            int num = _lockedPassiveSkills[heroType].Count
                    + _lockedItemSkills[heroType].Count
                    + _lockedWeapons[heroType].Count;
            if (num > 0)
            {
                return true;
            }
        }
        return false;
    }

    public void Show(Action closeCallback)
    {
        // The callback is kept for Close; choices are filled before the menu opens, and the top
        // bar stays hidden until Close.
        _closeCallback = closeCallback;
        PopulateRewardChoices();
        MenuManager.S.OpenMenu(gameObject);

        MenuManager.S.GetTopBarUI().gameObject.SetActive(false);
    }

    void OnEnable()
    {
        startTime = Time.unscaledTime;
    }

    void Close()
    {
        // The callback runs before the cache is cleared and the menu closes.
        if (_closeCallback != null)
        {
            _closeCallback();
        }

        // make sure to reset our info each time
        _lockedWeapons = null;
        _lockedItemSkills = null;
        _lockedPassiveSkills = null;

        MenuManager.S.GetTopBarUI().gameObject.SetActive(true);
        MenuManager.S.CloseMenu(gameObject);
    }

    void SelectCard(Vector2 newPos)
    {
        // The old card goes back to the unselected color before the new one takes the selected
        // color.
        if (_selectedCard != null)
        {
            _selectedCard.cardBgImage.color = cardUnselectedColor;
        }
        highlightPos = newPos;

        // Row-major index: with 3 columns, position (1, 1) is card 4. MoveCursor keeps positions
        // in range before calling here.
        int cardIdx = (int)highlightPos.y * numCols + (int)highlightPos.x;
        _selectedCard = _cards[cardIdx];
        _selectedCard.cardBgImage.color = cardSelectedColor;
        UpdateDescription();
    }

    /// <summary>
    /// Update the description panel based on the currently selected card.
    /// </summary>
    void UpdateDescription()
    {
        // A null description leaves the previous text in place. Bold spans are wrapped in a color
        // tag, so <b>Fire</b> becomes <color=#FF7F00><b>Fire</b></color>.
        string itemDescription = _selectedCard.GetItemDescription();
        if (itemDescription != null)
        {
            itemDescription = itemDescription.Replace("<b>", "<color=" + _descriptionBoldColorHex + "><b>");
            itemDescription = itemDescription.Replace("</b>", "</b></color>");
            descriptionText.text = itemDescription;
        }
    }

    void Update()
    {
        // give some delay before allowing player input
        // this is to prevent accidental selections due to the previous screen's player input
        float elapsedTime = Time.unscaledTime - startTime;
        // Unscaled time keeps the delay running even when the time scale is zero.
        if (elapsedTime < 1.0f)
        {
            return;
        }

        InputManager inputManager = InputManager.S;

        // only allow player 1 to make the choice
        // Assume only player1 has an actionset enabled, but it doesn't really matter as we only check player1 anyway
        if (inputManager.GetConfirmButton())
        {
            ConfirmChoice();
        }
        else
        {
            // Runs only on frames without a confirm press; the axis of player index 0 moves the
            // cursor.
            Vector2 offset = inputManager.GetPlayerAxisOffset(0);
            MoveCursor(offset);
        }
    }

    void ConfirmChoice()
    {
        // On failure the window stays open with the same card selected; on success Close runs the
        // callback and resets the cache.
        bool unlocked = _selectedCard.UnlockAndEquipItem();
        MusicManager sfxManager = MusicManager.S;
        if (unlocked)
        {
            sfxManager.PlayShot(sfxManager.sfx_confirm);
            Close();
        }
        else
        {
            sfxManager.PlayShot(sfxManager.sfx_invalid);
        }
    }

    void MoveCursor(Vector2 offset)
    {
        if (offset == Vector2.zero)
        {
            return;
        }

        Vector2 newPos = highlightPos + offset;

        bool success = true;
        // No wrapping: a move off any edge leaves the selection as it is and plays the invalid
        // sound.
        if (newPos.x < 0 || newPos.x >= numCols)
        {
            success = false;
        }
        else if (newPos.y < 0 || newPos.y >= numRows)
        {
            success = false;
        }
        MusicManager sfx = MusicManager.S;
        string sfxToPlay = sfx.sfx_invalid;
        if (success)
        {
            SelectCard(newPos);
            // Moves to the left or with positive y, which raises the row index, play the up-left
            // sound; all other moves play the down-right sound.
            if (offset.x < 0 || offset.y > 0)
            {
                sfxToPlay = sfx.sfx_cursorUpLeft;
            }
            else
            {
                sfxToPlay = sfx.sfx_cursorDownRight;
            }
        }
        sfx.PlayShot(sfxToPlay);
    }

    /// <summary>
    /// For each hero in the party, keeps the IDs from its unlockable lists that the save has not
    /// unlocked and resolves them to their data. PlaceItemSkill entries go to the item list and all
    /// other skills to the passive list. Heroes of the same type share one key, so the last one
    /// wins.
    /// </summary>
    void InitRewardChoices()
    {
        _lockedWeapons = new Dictionary<HeroTypes, List<InventoryItem>>();
        _lockedPassiveSkills = new Dictionary<HeroTypes, List<SkillData>>();
        _lockedItemSkills = new Dictionary<HeroTypes, List<PlaceItemSkill>>();

        var itemIDToItemMap = InventoryManager.GetItemIDToDataMap();
        var skillIDToSubAbilityMap = InventoryManager.GetSkillIDToDataMap();
        var currentSaveData = DataManager.Instance.currentGameData;
        List<short> unlockedWeaponIDs = currentSaveData.unlockedWeapons;
        List<short> unlockedSkillIDs = currentSaveData.unlockedSkills;

        foreach (Hero hero in HeroManager.S.heroes)
        {
            HeroTypes heroType = hero.GetHeroType();
            var lockedWeaponsCurrentHero = new List<InventoryItem>();
            List<short> heroWeaponIDs = hero.heroData.unlockableWeapons;
            foreach (short weaponID in heroWeaponIDs)
            {
                if (!unlockedWeaponIDs.Contains(weaponID))
                {
                    lockedWeaponsCurrentHero.Add(itemIDToItemMap[weaponID]);
                }
            }
            _lockedWeapons[heroType] = lockedWeaponsCurrentHero;

            var lockedPassiveSkills = new List<SkillData>();
            var lockedItemSkills = new List<PlaceItemSkill>();
            List<short> heroSkillIDs = hero.heroData.unlockableSkills;
            foreach (short skillID in heroSkillIDs)
            {
                if (!unlockedSkillIDs.Contains(skillID))
                {
                    var skillData = skillIDToSubAbilityMap[skillID];
                    var itemSkill = skillData as PlaceItemSkill;
                    if (itemSkill != null)
                    {
                        lockedItemSkills.Add(itemSkill);
                    }
                    else
                    {
                        lockedPassiveSkills.Add(skillData);
                    }
                }
            }
            _lockedPassiveSkills[heroType] = lockedPassiveSkills;
            _lockedItemSkills[heroType] = lockedItemSkills;
        }
    }

    void PopulateRewardChoices()
    {
        // Init runs here too, so Show works even if it is called before Start.
        if (_cards == null)
        {
            Init();
        }

        if (_lockedWeapons == null)
        {
            InitRewardChoices();
        }

        // Each row gets the hero at heroes[rowIdx % 2], so the party needs at least two heroes
        // whenever numRows exceeds one.
        for (int rowIdx = 0; rowIdx < numRows; rowIdx++)
        {
            // Even rows belong to player 1's hero (the party's first) and odd rows to player 2's
            // (the second): the cache is keyed by the types of the heroes in HeroManager.
            HeroTypes heroType = HeroManager.S.heroes[rowIdx % 2].GetHeroType();
            PopulateRewardChoicesForRow(rowIdx, heroType);
        }

        // Refreshes the text for the card under the cursor, whose item has just changed.
        UpdateDescription();
    }

    void PopulateRewardChoicesForRow(int rowIdx, HeroTypes heroType)
    {
        // Fills only columns 0, 1 and 2 of the row. Item skills and weapons come from
        // prerequisite-filtered lists built fresh here, and removing the picks from them keeps the
        // third card from repeating the first two.
        var lockedPassiveSkillsCurrentHero = _lockedPassiveSkills[heroType];
        var lockedItemSkillsCurrentHero = GetUnlockableItemSkills(heroType);
        var lockedWeaponsCurrentHero = GetUnlockableWeapons(heroType);

        int colNum = 0;
        int cardIdx = rowIdx * numCols + colNum;

        RewardItemCard card = _cards[cardIdx];
        PlaceItemSkill locked1ItemSkill = null;
        if (lockedItemSkillsCurrentHero.Count > 0)
        {
            int randomItemSkillIdx = UnityEngine.Random.Range(0, lockedItemSkillsCurrentHero.Count);
            locked1ItemSkill = lockedItemSkillsCurrentHero[randomItemSkillIdx];
            lockedItemSkillsCurrentHero.RemoveAt(randomItemSkillIdx);
        }
        // A null item is passed when the category has no candidates.
        card.SetItem(locked1ItemSkill, heroType);

        ++cardIdx;
        card = _cards[cardIdx];
        InventoryItem locked1Weapon = null;
        if (lockedWeaponsCurrentHero.Count > 0)
        {
            int randomWeaponIdx = UnityEngine.Random.Range(0, lockedWeaponsCurrentHero.Count);
            locked1Weapon = lockedWeaponsCurrentHero[randomWeaponIdx];
            lockedWeaponsCurrentHero.RemoveAt(randomWeaponIdx);
        }
        card.SetItem(locked1Weapon, heroType);

        ++cardIdx;
        card = _cards[cardIdx];
        // Column 2 draws from whichever categories still have entries, using the configured
        // weights.
        InventoryItem locked2Item = GetWeightedRandomReward(lockedPassiveSkillsCurrentHero, lockedItemSkillsCurrentHero, lockedWeaponsCurrentHero);
        card.SetItem(locked2Item, heroType);
    }

    protected List<InventoryItem> GetUnlockableWeapons(HeroTypes heroType)
    {
        // A locked weapon is offered only if it upgrades from nothing or its prerequisite is
        // already unlocked for this hero. Each entry is read as WeaponData.
        var lockedWeaponsCurrentHero = _lockedWeapons[heroType];
        var unlockable = new List<InventoryItem>();
        var unlockedWeaponIDs = InventoryManager.GetUnlockedWeaponIDs(heroType);
        foreach (var weaponItem in lockedWeaponsCurrentHero)
        {
            var weaponData = weaponItem as WeaponData;
            short prereqWeaponID = weaponData.upgradesFrom;
            if (prereqWeaponID == InventoryItem.noID || unlockedWeaponIDs.Contains(prereqWeaponID))
            {
                unlockable.Add(weaponItem);
            }
        }

        return unlockable;
    }

    protected List<PlaceItemSkill> GetUnlockableItemSkills(HeroTypes heroType)
    {
        // An item skill is offered when its fusion recipe is empty or every ID in it is among this
        // hero's unlocked skills; recipe {A, B} with only A unlocked is left out.
        var lockedItemSkillsCurrentHero = _lockedItemSkills[heroType];
        var unlockable = new List<PlaceItemSkill>();
        var heroSkillIDs = HeroManager.S.GetHero(heroType).heroData.unlockableSkills;
        // Keeps only the save's unlocked skills that are on this hero's unlockable list.
        var unlockedFullSkillIDs = DataManager.Instance.currentGameData.unlockedSkills.FindAll(sID => heroSkillIDs.Contains(sID));
        foreach (var itemSkill in lockedItemSkillsCurrentHero)
        {
            if (itemSkill.fusionRecipe.Length == 0)
            {
                unlockable.Add(itemSkill);
                continue;
            }
            bool canUnlock = true;
            foreach (var skillFusionID in itemSkill.fusionRecipe)
            {
                if (unlockedFullSkillIDs.IndexOf(skillFusionID) < 0)
                {
                    canUnlock = false;
                    break;
                }
            }
            if (canUnlock)
            {
                unlockable.Add(itemSkill);
            }
        }
        return unlockable;
    }

    /// <summary>
    /// Return a random reward from 1 of the 3 categories: passive, itemSkill, or weapon
    /// </summary>
    protected InventoryItem GetWeightedRandomReward(List<SkillData> passiveSkills, List<PlaceItemSkill> itemSkills, List<InventoryItem> weapons)
    {
        InventoryItem rewardItem = null;
        // Empty categories weigh 0. With weights 1, 2 and 2 and no item skills, the total is 3: a
        // draw below 1 picks a passive, and anything else picks a weapon.
        float passiveTotal = passiveSkills.Count > 0 ? passiveWeight : 0;
        float itemTotal = itemSkills.Count > 0 ? itemWeight : 0;
        float weaponTotal = weapons.Count > 0 ? weaponWeight : 0;
        float totalWeight = passiveTotal + itemTotal + weaponTotal;
        if (totalWeight == 0)
        {
            return null;
        }
        // Unity's float Range includes both ends.
        float randomWeight = UnityEngine.Random.Range(0, totalWeight);
        if (randomWeight < passiveTotal)
        {
            int rewardIdx = UnityEngine.Random.Range(0, passiveSkills.Count);
            rewardItem = passiveSkills[rewardIdx];
            // The pick is removed from the list passed in, so callers see the shortened list.
            passiveSkills.RemoveAt(rewardIdx);
        }
        else if (randomWeight < passiveTotal + itemTotal)
        {
            int rewardIdx = UnityEngine.Random.Range(0, itemSkills.Count);
            rewardItem = itemSkills[rewardIdx];
            itemSkills.RemoveAt(rewardIdx);
        }
        else
        {
            int rewardIdx = UnityEngine.Random.Range(0, weapons.Count);
            rewardItem = weapons[rewardIdx];
            weapons.RemoveAt(rewardIdx);
        }
        return rewardItem;
    }
}
