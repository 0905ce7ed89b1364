/*
 * Obsolete load menu declaring only fields: a static instance, three save-slot displays, a
 * selected button, confirm title and text, a highlight and a sound name.
 */
using UnityEngine;
using System;
using Object = System.Object;

[Obsolete]
public class MenuLoad : Menu {

    public static MenuLoad S;
    public MenuSaveData[] menuSaveData = new MenuSaveData[3];
	public OldButton currentSelectButton;
	public GameObject confirmTitle;
	public TextMesh confirmText;
	public Transform itemHighlight;
	public string sfx_state;
}
