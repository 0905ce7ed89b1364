/*
 * Lists one hero's equippable weapons and unlocked passive skills on a fixed set of cards under
 * cardAnchor, and tracks which card holds the equipped weapon. EquipmentUI calls Init once,
 * PopulateCards each time the menu opens, SetEquippedCard when a weapon is confirmed and
 * ApplyChanges when the menu closes. A weapon change is only recorded here until ApplyChanges
 * passes it to the hero.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipmentPanel : MonoBehaviour
{
    public EquipmentCard equippedWeaponCard
    {
        get { return _equippedWeaponCard; }
    }

    public HeroTypes heroType;
    public Transform cardAnchor;

    private Hero _hero;
    private List<EquipmentCard> _cards;

    private bool _isWeaponChanged = false;
    private EquipmentCard _equippedWeaponCard;

    public void Init(Color defaultColor)
    {
        // Later calls return early. Children without an EquipmentCard are skipped, so card order
        // follows child order.
        if (_cards != null)
        {
            return;
        }

        int numCards = cardAnchor.childCount;
        _cards = new List<EquipmentCard>(numCards);

        for (int i = 0; i < numCards; i++)
        {
            Transform childTransform = cardAnchor.GetChild(i);
            var card = childTransform.GetComponent<EquipmentCard>();
            if (card == null)
            {
                continue;
            }
            card.backdropImage.color = defaultColor;
            card.parentPanel = this;
            _cards.Add(card);
        }
    }

    public List<EquipmentCard> GetCards()
    {
        return _cards;
    }

    /// <summary>
    /// Fill cards based on the current character's unlocked weapons and extra sub abilities
    /// </summary>
    public void PopulateCards(EquipmentUI equipmentUI, Hero hero)
    {
        // Drops any unapplied change left from the previous opening.
        _isWeaponChanged = false;
        _hero = hero;

        HeroTypes heroType = _hero.GetHeroType();
        var currentHeroSaveData = DataManager.Instance.currentGameData.TryGetHeroSaveData(heroType);

        // Weapons fill the first cards, passives the next, and the rest are shown locked. With 5
        // cards, 3 weapons and 1 passive, cards 0 to 2 hold weapons, card 3 the passive and card 4
        // is blank. Entries beyond the card count are dropped after the warning.
        int maxNumCards = _cards.Count;
        int cardIdx = 0;

        var equippableWeapons = InventoryManager.GetEquippableWeapons(heroType);
        var unlockedPassiveSkills = GetUnlockedPassiveSkills(heroType);
        if (equippableWeapons.Count + unlockedPassiveSkills.Count > maxNumCards)
        {
            Debug.LogWarning(name + ": " + heroType + " has more equippableWeapons (" + equippableWeapons.Count
                    + ") and passive skills (" + unlockedPassiveSkills.Count
                    + ") than cards (" + maxNumCards + ")");
        }
        for (int i = 0; i < equippableWeapons.Count; i++)
        {
            if (cardIdx >= maxNumCards)
            {
                break;
            }
            EquipmentCard card = _cards[cardIdx];
            ++cardIdx;
            InventoryItem weapon = equippableWeapons[i];
            // The equipped card is recorded before ResetHighlight, so that card gets the equipped
            // color.
            if (weapon.id == currentHeroSaveData.equippedWeapon)
            {
                _equippedWeaponCard = card;
            }
            card.ResetHighlight(equipmentUI);
            card.itemImage.color = Color.white;

            card.SetItem(equipmentUI, weapon, heroType);
        }

        for (int i = 0; i < unlockedPassiveSkills.Count; i++)
        {
            if (cardIdx >= maxNumCards)
            {
                break;
            }
            EquipmentCard card = _cards[cardIdx];
            ++cardIdx;
            SkillData skill = unlockedPassiveSkills[i];
            card.itemImage.color = Color.white;
            // SetItem runs before ResetHighlight here because ResetHighlight picks the equipped
            // color for cards holding a skill.
            card.SetItem(equipmentUI, skill, heroType);
            card.ResetHighlight(equipmentUI);
        }

        while (cardIdx < maxNumCards)
        {
            // remaining unused cards get blank ui
            EquipmentCard card = _cards[cardIdx];
            ++cardIdx;
            card.SetItem(equipmentUI, null, heroType);
            card.itemImage.color = equipmentUI.lockedIconColor;
        }
    }

    protected List<SkillData> GetUnlockedPassiveSkills(HeroTypes heroType)
    {
        // Keeps only SubAbilitySkill entries not marked hidden.
        var unlockedSkillIDs = InventoryManager.GetUnlockedSkillIDs(heroType);
        var unlockedPassives = new List<SkillData>();
        var allSkills = InventoryManager.GetSkillIDToDataMap();
        foreach (var skillID in unlockedSkillIDs)
        {
            var skillData = allSkills[skillID];
            if (skillData is SubAbilitySkill && !skillData.hidden)
            {
                unlockedPassives.Add(skillData);
            }
        }
        return unlockedPassives;
    }

    public void SetEquippedCard(EquipmentUI equipmentUI, EquipmentCard newEquippedCard)
    {
        if (_equippedWeaponCard == newEquippedCard)
        {
            Debug.Log("Already equipped");
            return;
        }
        // The field is updated before the previous card is reset, so ResetHighlight no longer sees
        // that card as equipped and gives it the default color.
        EquipmentCard previouslyEquippedCard = _equippedWeaponCard;
        _equippedWeaponCard = newEquippedCard;
        if (previouslyEquippedCard != null)
        {
            previouslyEquippedCard.ResetHighlight(equipmentUI);
        }
        // The new card gets the selection color because the cursor is on it.
        _equippedWeaponCard.SetHighlight(equipmentUI, equipmentUI.highlightColorP1);
        _isWeaponChanged = true;
    }

    public void ApplyChanges()
    {
        // Called from EquipmentUI.OnDisable; the hero's weapon is re-initialized only after a
        // change.
        if (_isWeaponChanged)
        {
            // need to reset UI if player's equip is updated
            // also saves the equipped data
            _hero.InitializeWeapon();
            _isWeaponChanged = false;
        }
    }
}
