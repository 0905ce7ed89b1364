using UnityEngine;

/// <summary>
/// Display settings of the world map, handed to its area and level nodes when they are selected
/// or confirmed: the colours and materials of each node state, and the sound for starting a level.
/// </summary>
public class WorldMapOverlay : MonoBehaviour
{
    [Tooltip("Only level nodes are shown and selected; area nodes keep their colour.")]
    public bool levelModeOnly;

    [Header("Areas")]
    public Color unlockedAreaColor = Color.white;
    public Color highlightAreaColor = Color.yellow;

    [Header("Levels")]
    public Material defaultLevelMaterial;
    public Material highlightLevelMaterial;
    public Color unlockedLevelColor = Color.white;
    public Color beatLevelColor = Color.green;
    public Color earnedAllRewardsColor = Color.yellow;

    [Header("Rewards")]
    public Color rewardEarnedColor = Color.white;
    public Color rewardLockedColor = Color.gray;

    [FMODUnity.EventRef]
    public string startLevelSFX;
}
