/*
 * Marked obsolete, this Dialog subclass only declares a message field and scene references.
 */
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead", false)]
public class Dialog1_1 : Dialog {
	GameMessage message;
	
	public HoverCraftControl hoverCraft;
	public Transform hoverCraftLandPoint;

	public GameObject startWall;
}
