/*
 * Save menu fields on a Menu subclass: the selected button, confirmation text, a highlight and a
 * three-slot menuSaveData array.
 */
using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete]
public class MenuSave : Menu
{
	public static MenuSave S;

	public OldButton currentSelectButton;	//current button that is using
	public GameObject confirmTitle;
	public TextMesh confirmText;
	
	public Transform itemHighlight;
	
	public MenuSaveData[] menuSaveData = new MenuSaveData[3];
	
	public string sfx_state;
}
