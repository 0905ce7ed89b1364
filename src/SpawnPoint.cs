using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component that defines open locations to spawn enemies from with SpawnManager
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    // Enemies can spawn from this SpawnPoint as long as they don't have a tag listed in the disableTags string, delimiter is ' ' or ',' (e.g. "Flying Boss Air")
    public string disableTags;

    // SpawnPoint can spawn enemies from selected burst list for the current wave spawned by SpawnManager as long as current wave is within waveUnlocked, starting from 0
    // This should be set to the same or lower value as SpawnManager's burstList waveUnlocked for this SpawnPoint
    public int waveUnlocked;

    // Indicator direction to target in Tower Defense mode
    public Directions direction;

    // Directional fx offset
    public Vector2 fxOffset;


    /// <summary>
    /// Null when disableTags is empty, which lets every burst use this point.
    /// </summary>
    List<string> _disableTagList;
    GameObject _tdIndicator;


    #region Unity callbacks

    // Called when the object awakens, and before any Start functions are called
    protected void Awake()
    {
        if (!string.IsNullOrEmpty(disableTags))
        {
            char[] delimiters = { ' ', ',' };
            // RemoveEmptyEntries keeps doubled separators such as ", " from producing empty tags.
            _disableTagList = new List<string>(disableTags.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries));
        }

        // NONE is derived from facing: a positive x scale gives RIGHT, and zero or negative gives
        // LEFT.
        if (direction == Directions.NONE)
        {
            direction = (transform.localScale.x > 0) ? Directions.RIGHT : Directions.LEFT;
        }
    }

    // Called after Awake and before the first Update
    protected void Start()
    {
        // Registered in Start so that SpawnManager.Awake has already set Instance. With no
        // SpawnManager the point is never used for waves.
        var spawnManager = SpawnManager.Instance;
        if (spawnManager != null)
        {
            spawnManager.RegisterSpawnPoint(this);
        }
    }

    // Called when the object is destroyed
    protected void OnDestroy()
    {
        // Returns the pooled arrow so it is not left behind.
        RemoveTDIndicator();
    }

    #endregion


    /// <summary>
    /// Returns true if the given list of burst tags is not empty and it matches one of this SpawnPoint's disable tags
    /// </summary>
    /// <param name="burstTags"></param>
    /// <returns></returns>
    public bool MatchesDisableTags(List<string> burstTags)
    {
        // No tags to check
        if (_disableTagList == null || burstTags == null) return false;

        foreach (string burstTag in burstTags)
        {
            // This is an exact, case-sensitive string comparison.
            if (_disableTagList.Contains(burstTag))
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// In TD mode, spawn a directional arrow at the indicator point of this spawn point
    /// </summary>
    public void AddTDIndicator(EquipmentColor.ColorType dominantColor)
    {
        // There is at most one arrow per point, and a later call while one exists keeps the first
        // arrow's colour.
        if (_tdIndicator == null)
        {
            _tdIndicator = PoolManager.S.GetObject(PoolManager.S.enemyArrowIndicator, Vector3.zero);

            var indicatorScript = _tdIndicator.GetComponent<EnemyIndicator>();
            // NORMAL shows a white arrow.
            var indicatorColor = dominantColor != EquipmentColor.ColorType.NORMAL ? Singleton<DamageManager>.Instance.GetTintColor(dominantColor) : Color.white;


            indicatorScript.SetTarget(this, indicatorColor);
        }
    }

    /// <summary>
    /// In TD mode, remove the directional arrow at the indicator point of this spawn point
    /// </summary>
    public void RemoveTDIndicator()
    {
        if (_tdIndicator != null)
        {
            PoolManager.S.PutObject(PoolManager.S.enemyArrowIndicator, _tdIndicator);
            _tdIndicator = null;
        }
    }


    void OnDrawGizmos()
    {
        if (direction == Directions.LEFT)
        {
            Gizmos.DrawIcon(transform.position, "SpawnPointIconLeft.png", true);
        }
        else
        {
            Gizmos.DrawIcon(transform.position, "SpawnPointIconRight.png", true);
        }
    }
}
