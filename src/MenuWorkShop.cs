/*
 * Workshop menu fields on a Menu subclass: four-slot ButtonInventory arrays for items, weapons,
 * shared items and bags, two WorkShopItem detail panels, highlights, scrap sprites and an upgrade
 * sound name.
 */
using UnityEngine;
using System;
using Rewired;

//========
// OBSOLETE
//========

[System.Obsolete]
public class MenuWorkShop : Menu
{
	public static MenuWorkShop S;

	public HeroesItemData itemData;

	public ButtonInventory[] bartItems = new ButtonInventory[4];
	public ButtonInventory[] bartWeapons = new ButtonInventory[4];

	public ButtonInventory[] cluItems = new ButtonInventory[4];
	public ButtonInventory[] cluWeapons = new ButtonInventory[4];

	public ButtonInventory[] shareItems = new ButtonInventory[4];
	
	public ButtonInventory[] bags = new ButtonInventory[4];
	
	/// <summary>
	/// Groups the sprite and text references that one item detail panel uses: name, detail, two
	/// state lines, upgrade text, material costs and upgrade visuals.
	/// </summary>
	[System.Serializable]
	public struct WorkShopItem
	{
		public SpriteRenderer itemGUI;

		public TextMesh itemName;
		public TextMesh itemDetail;
		
		public TextMesh itemState1;
		public TextMesh itemState2;
		public TextMesh itemUpgrade;
		
		public GameObject materialTitle;
			

		public TextMesh[] itemCostAmount;
		public SpriteRenderer[] itemCostRender;
		
		public SpriteRenderer upgradeBG;
		public TextMesh upgradeTitle;
		public SpriteRenderer upgradeGUI;
	}
	
	public WorkShopItem[] workshopitem = new WorkShopItem[2];

	public Transform[] itemHighlight;

	public Sprite[] scrapSprite = new Sprite[4];

	public string sfx_itemUpgrade;

	public int maxletterPerLine = 25;

}
