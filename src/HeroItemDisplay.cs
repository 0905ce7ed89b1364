using UnityEngine;

public class HeroItemDisplay : MonoBehaviour
{

	public Transform spriteTransform;
	SpriteRenderer itemRenderer;   // Use it just Set the sprite, so we don't rotate.
	SpriteRenderer banRenderer;   // use to show that this pawn is banned
    SpriteRenderer selectedRenderer;   // use to show that this pawn is selected

	void Awake()
	{
		// Child names must match exactly; Find returns null when a child is missing, and the
		// following GetComponent call then throws.
		spriteTransform = transform.Find("ItemSprite");
        itemRenderer = spriteTransform.GetComponent<SpriteRenderer>();
		banRenderer = transform.Find("GUI_NoResource").GetComponent<SpriteRenderer>();
        selectedRenderer = transform.Find("SelectIcon").GetComponent<SpriteRenderer>();
    }

	// ******** Editor Methods *********
	public void Reset()
	{
		// Reset is also called by Unity when the component is added or reset in the editor, before
		// Awake has run there, so the renderer fields may still be unset.
		if (itemRenderer == null || banRenderer == null || selectedRenderer == null)
		{
			Awake();
		}
		SetSprite(null);
		SetBan(false);
        SetSelected(false);
    }

	// ******** Public Methods *********
	// Set the icon of this item
	public void SetSprite(Sprite targetSprite)
    {
		itemRenderer.sprite = targetSprite;
    }

	// Set the ban icon
	public void SetBan( bool isBanned ) 
    {
		banRenderer.enabled = isBanned;
    }

	// Show the item is selected or not
    public void SetSelected(bool isSelected)
    {
        selectedRenderer.enabled = isSelected;
        if(isSelected)
        {
            itemRenderer.color = new Color(255 / 255.0f, 255 / 255.0f, 255 / 255.0f, 255 / 255.0f);
        }
        else
        {
            // Only alpha changes, so unselected icons keep their colours but are drawn at half
            // opacity.
            itemRenderer.color = new Color(255 / 255.0f, 255 / 255.0f, 255 / 255.0f, 0.5f);
        }
    }

}
