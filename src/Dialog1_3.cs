/*
 * Marked obsolete, this Dialog subclass declares only a private message field.
 */
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead", false)]
public class Dialog1_3 : Dialog {
	GameMessage message;
}
