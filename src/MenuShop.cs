using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete("Use ShopUI instead")]
public class MenuShop : MonoBehaviour {

	public TextMesh shopName;
	public TextMesh confirmText;
	public TextMesh selectedItemName;
	public TextMesh selectedItemDescription;
	public SpriteRenderer selectedItemIcon;
	public SpriteRenderer selectedItemHeroIcon;
	public SpriteRenderer shopIcon;
		
	//for reloading a list of items - Is shop number
	[ShopID]
	public short currentShopID = 0;
	
	public Color textColor1;		// Color1 of text rows
	public Color textColor2;		// Color2 of text rows
	
	public GameObject itemRowPrefab;
	
	/// <summary>
	/// Stored as Transforms, so existing scenes must reference scene objects rather than
	/// coordinates.
	/// </summary>
	public Transform[] slotAnchorPositions;		// Now using Transforms, used to be Vector2s

	public Renderer refDescriptionWidth;
}
