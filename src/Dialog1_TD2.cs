/*
 * Obsolete Dialog subclass declaring a message, an Aegis trigger and script, and a sleep point.
 */
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead", false)]
public class Dialog1_TD2 : Dialog {
	GameMessage message;
	
	public GameObject aegisTrigger;
	public Aegis aegisScript;
	public Transform cluSleepPoint;
}
