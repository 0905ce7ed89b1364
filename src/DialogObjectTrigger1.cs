/*
 * Obsolete DialogTrigger subclass adding nothing to the fields it inherits.
 */
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead", false)]
public class DialogObjectTrigger1 : DialogTrigger {
}
