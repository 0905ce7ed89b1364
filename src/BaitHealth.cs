using UnityEngine;

/// <summary>
/// Deprecated bait component with no behaviour.
/// </summary>
[System.Obsolete]
public class BaitHealth : MonoBehaviour
{
}
