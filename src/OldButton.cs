/*
 * Menu button linked to its four neighbours; Start uses its own sprite renderer if none is set.
 */
using UnityEngine;

[System.Obsolete]
public class OldButton : MonoBehaviour
{
	public OldButton up;
	public OldButton down;
	public OldButton right;
	public OldButton left;
	public int buttonNumber;
	public SpriteRenderer spriteRender;
	
	void Start() {
		if (spriteRender == null) {
			spriteRender = gameObject.GetComponent<SpriteRenderer>();
		}
	}
}
