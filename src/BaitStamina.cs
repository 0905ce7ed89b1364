using UnityEngine;

/// <summary>
/// Deprecated bait component that only holds its enemy speed and player stamina settings.
/// </summary>
[System.Obsolete]
public class BaitStamina : MonoBehaviour
{
    /// <summary>
    /// Neither field is read in this class. They only hold inspector values.
    /// </summary>
    public float enemySpeedMultiplier = 1.5f;
    public float playerStaminaIncrease = 2.0f;
}
