using UnityEngine;

/// <summary>
/// Inventory menu slot: the item it shows and the hero it belongs to.
/// </summary>
public class ButtonInventory : OldButton
{
    public InventoryItem data;
    public HeroTypes heroType;
}
