using UnityEngine;

/// <summary>
/// Base of the legacy per-level dialog scripts (Dialog1_1, Dialog2, ...), kept only so their
/// serialized fields still load.
/// </summary>
[System.Obsolete("Use the new Dialogue System instead", false)]
public class Dialog : MonoBehaviour {
}
