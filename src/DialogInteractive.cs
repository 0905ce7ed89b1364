/*
 * Obsolete component holding a dialog name and a private DialogManager reference.
 */
using UnityEngine;

[System.Obsolete]
public class DialogInteractive : MonoBehaviour
{
	public string dialogName;

    private DialogManager dialogManager;
}
