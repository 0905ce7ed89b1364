/*
 * Shows one weapon or skill slot in an equipment panel: its icon, level label and backdrop color.
 * It pushes its item to the shared description panel when highlighted and equips weapons when
 * confirmed.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI element that corresponds to a single item that appears inside the Equipment UI
/// </summary>
public class EquipmentCard : MonoBehaviour
{
    public Image backdropImage;
    public Image itemImage;
    public Image labelBackdrop;
    public Text label;

    /// <summary>
    /// Set by EquipmentPanel.Init; ResetHighlight needs it to tell whether this card holds the
    /// equipped weapon.
    /// </summary>
    [System.NonSerialized]
    public EquipmentPanel parentPanel;

    protected InventoryItem _itemData;
    protected HeroTypes _heroType;

    /// <summary>
    /// Refresh the sprite and set the new item
    /// </summary>
    public void SetItem(EquipmentUI equipmentUI, InventoryItem itemData, HeroTypes heroType)
    {
        // A null item is never skipped, so an empty slot always gets the lock sprite again.
        if (itemData != null && _itemData == itemData)
        {
            // early-out because item hasn't changed
            return;
        }
        _itemData = itemData;
        _heroType = heroType;
        if (_itemData == null)
        {
            itemImage.sprite = equipmentUI.lockSprite;
        }
        else
        {
            itemImage.sprite = _itemData.sprite;
        }

        WeaponData weaponData = itemData as WeaponData;
        if (weaponData != null)
        {
            // Only weapons get a level label, e.g. LV2; for any other item the label is cleared.
            label.text = "LV" + weaponData.GetLevel();
        }
        else
        {
            label.text = string.Empty;
        }
    }

    public void SetHighlight(EquipmentUI equipmentUI, Color highlightColor)
    {
        backdropImage.color = highlightColor;
        labelBackdrop.color = highlightColor;

        equipmentUI.descriptionPanel.SetEquipment(_itemData);
        // The description panel is hidden for empty slots.
        equipmentUI.descriptionPanel.gameObject.SetActive(_itemData != null);
    }

    public void ResetHighlight(EquipmentUI equipmentUI)
    {
        // Skills and the panel's equipped weapon use the equipped color, and the label backdrop
        // follows the backdrop.
        if (_itemData is SkillData || this == parentPanel.equippedWeaponCard)
        {
            backdropImage.color = equipmentUI.equippedColor;
        }
        else
        {
            backdropImage.color = equipmentUI.defaultColor;
        }
        labelBackdrop.color = backdropImage.color;
    }

    public bool TryEquipItem()
    {
        if (_itemData is WeaponData)
        {
            // A nonzero weapon override for the level refuses the change; non-weapon items always
            // return false.
            if (LevelManager.S.GetWeaponOverride(_heroType) != 0)
            {
                Debug.LogWarning("Can't equip " + _itemData.GetEditorName() + ": current level has a weapon override");
                return false;
            }
            InventoryManager.SetEquippedWeapon(_heroType, _itemData.id);
            return true;
        }
        return false;
    }
}
