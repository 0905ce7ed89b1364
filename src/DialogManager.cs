/*
 * Holds flags for the dialog state and a dialog speed value, as fields only, with no behavior.
 */
using UnityEngine;
using System;

[Obsolete("Use the new Dialogue System instead")]
public class DialogManager : MonoBehaviour
{
	//Dialog mode vars
	public bool isDialogPlayed;

	[HideInInspector]
	public bool isInDialog;
	[HideInInspector]
	public bool isDialogFinish = false;
	[HideInInspector]
	public bool isChangeDialog = false;
	public float dialogSpeed = 0.05f;
}
