using UnityEngine;

/// <summary>
/// Obsolete hover craft of the first level's old dialog; only the legacy Dialog1_1 points at it,
/// and nothing calls it.
/// </summary>
[System.Obsolete]
public class HoverCraftControl : MonoBehaviour
{
}
