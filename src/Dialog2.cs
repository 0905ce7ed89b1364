/*
 * Marked obsolete with a warning rather than an error, this Dialog subclass adds no members.
 */
using System;
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead", false)]
public class Dialog2 : Dialog {
}
