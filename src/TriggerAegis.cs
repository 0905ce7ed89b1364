/*
 * Marked obsolete; adds only an aegisEye object reference to TriggeredObject.
 */
using UnityEngine;

[System.Obsolete]
public class TriggerAegis : TriggeredObject
{
	public GameObject aegisEye;
}
