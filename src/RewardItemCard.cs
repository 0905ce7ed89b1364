/*
 * Shows one skill or weapon reward for a given hero on a card and can grant it. SetItem stores the
 * item and hero, fills the icon and texts, and blanks them when the item is null.
 * UnlockAndEquipItem later uses that stored pair to unlock the item through InventoryManager and
 * re-initialize the hero's skills or weapon.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Something to render reward info in Skill/Weapon Unlock screen
/// </summary>
public class RewardItemCard : MonoBehaviour {

	public Image itemIcon;
	public Image cardBgImage;

	public Text itemName;
	public Text rewardType;
	public Text rewardDescription;

	private InventoryItem _itemData;
	private HeroTypes _heroType;


	/// <summary>
	/// Returns false only when no item was set. Any other item returns true, including one that is
	/// neither SkillData nor WeaponData, which unlocks nothing.
	/// </summary>
	public bool UnlockAndEquipItem() {
		if (_itemData == null) {
			Debug.Log("ItemCard is empty");
			return false;
		}

		Hero hero = HeroManager.S.GetHero(_heroType);

		if (_itemData is SkillData) {
			InventoryManager.UnlockSkill(_itemData.id);

			//If your data is an instance of my class, then cast it to that class so you can use it
			PlaceItemSkill placeItemSkill = _itemData as PlaceItemSkill;
			// A PlaceItemSkill with an empty fusionRecipe falls through to the SubAbilitySkill
			// check and then to the basic-skill log.
			if (placeItemSkill != null && placeItemSkill.fusionRecipe.Length > 0) {
				Debug.Log("Unlocked fusion skill " + _itemData.displayName);
			} else if (_itemData is SubAbilitySkill) {
				Debug.Log("Unlocked passive skill " + _itemData.displayName);
			} else {
				Debug.Log("Unlocked basic skill " + _itemData.displayName);
			}

			hero.InitializeSkills();
		} else if (_itemData is WeaponData) {
			// The save data gets the unlock and the equipped weapon id before InitializeWeapon is
			// called.
			HeroSaveData data = InventoryManager.GetHeroSaveData(_heroType);

			InventoryManager.UnlockWeapon(data, _itemData.id);
			data.equippedWeapon = _itemData.id;
			hero.InitializeWeapon();

			Debug.Log("Unlocked and equipped weapon " + _itemData.displayName);
		}

		return true;
	}

	public void SetItem(InventoryItem itemData, HeroTypes heroType) {
		_itemData = itemData;
		_heroType = heroType;

		bool emptyItemData = (itemData == null);

		itemIcon.enabled = !emptyItemData;
		if (emptyItemData) {
			itemName.text = string.Empty;
			rewardType.text = string.Empty;
			rewardDescription.text = string.Empty;
		} else {
			itemIcon.sprite = itemData.sprite;
			itemName.text = itemData.GetDisplayName();
			rewardType.text = GetRewardTypeString(itemData, heroType);
			rewardDescription.text = "Unlock";
		}
	}

	private string GetRewardTypeString(InventoryItem itemData, HeroTypes heroType) {
		// The hero type matters only for PlaceItemSkill: BART gives a turret card, CLU a trap
		// card, and any other hero the placeholder text.
		if (itemData is PlaceItemSkill) {
			switch (heroType) {
				case HeroTypes.BART:
					return "Turret Card";
				case HeroTypes.CLU:
					return "Trap Card";
				default:
					return "<NotImplemented>";
			}
		} else if (itemData is SkillData) {
			return "Skill Card";
		} else if (itemData is WeaponData) {
			return "Weapon Card";
		} else {
			return "<NotImplemented>";
		}
	}

	/// <summary>
	/// return short description for the reward
	/// </summary>
	public string GetItemDescription() {
		// Returns null when no item is set.
		return _itemData != null ? _itemData.GetDescription() : null;
	}

}
