/*
 * Marked obsolete; extends TriggeredChest with fields only: a dialog name, stamina bar objects, a
 * trigger time and a snare.
 */
using System;
using UnityEngine;

[Obsolete]
public class TriggeredChestArea1Snare : TriggeredChest
{
	public string dialogName;

	public GameObject guiStaminaBar;

	public GameObject guiStaminaFill;

	public float triggerTime;

	public GameObject snare;
}
