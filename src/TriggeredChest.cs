/*
 * Marked obsolete; a TriggeredObject that only declares inspector fields for a treasure object, an
 * open sound and a pop direction.
 */
using System;
using UnityEngine;

[Obsolete]
public class TriggeredChest : TriggeredObject
{
	public GameObject treasureObject;

	public string sfx_boxOpen;

	public int popDirection = 1;
}
