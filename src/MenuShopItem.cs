/*
 * Fields for one shop item row: its name text, a highlight object, and an icon-plus-amount pair
 * for each resource cost.
 */
using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete("Use ShopUI (ShopItemMenu+ShopItemCard) instead")]
public class MenuShopItem : MonoBehaviour
{
	[System.Serializable]
	public struct ResourceCostUI {
		public SpriteRenderer icon;
		public TextMesh amount;
	}
	
	public TextMesh itemName;
	
	public GameObject selectedHighlight;
	
	public ResourceCostUI[] resourceCostUis;
}
