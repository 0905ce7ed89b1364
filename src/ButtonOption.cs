/*
 * Menu button with a menu option; Start finds its sprite under the SelectedSprite child.
 */
using UnityEngine;

[System.Obsolete]
public class ButtonOption : OldButton 
{
	public MenuOption.EMenuOption menuOption;
	
	void Start() {
		if (spriteRender == null) {
			spriteRender = transform.Find("SelectedSprite").GetComponentInChildren<SpriteRenderer>();
		}
	}
}
