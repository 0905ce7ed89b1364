/*
 * Serializable shop definition made of an ID, a display name, an icon and its list of items for
 * sale.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Shop 
{
	public short	id;
	public string	displayName;
	public Sprite 	icon;
	public List<ShopItem>	itemsForSale = new List<ShopItem>();
}
