/*
 * Serializable description of one enemy burst. It holds metadata and the enemies it spawns with
 * their time offsets. Its space- or comma-separated tags are parsed lazily into a cached list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BurstData
{
    public short id;

    public string displayName;
    public string tags;
    public float difficulty;
    public int nextBurstDelay;

    /// <summary>
    /// Cache built by GetTagList. Call ResetTagList after changing tags, or the old list keeps
    /// being returned.
    /// </summary>
    [NonSerialized]
    private List<string> _tagList;

    public List<EnemySpawnInfo> enemies = new List<EnemySpawnInfo>();

    [Serializable]
    public class EnemySpawnInfo
    {
        public GameObject enemyPrefab;
        public int timeOffset;
    }

    public BurstData ()
    {
    }

    /// <summary>
    /// Copies every field except id. The enemies list is new, but it holds the same EnemySpawnInfo
    /// objects as src.
    /// </summary>
    public BurstData (BurstData src)
    {
        displayName = src.displayName;
        tags = src.tags;
        difficulty = src.difficulty;
        nextBurstDelay = src.nextBurstDelay;
        enemies = new List<EnemySpawnInfo>(src.enemies);
    }
    
    public List<string> GetTagList ()
    {
        if (_tagList == null)
        {
            if (!string.IsNullOrEmpty(tags))
            {
                var delimiters = new[] { ' ', ',' };
                // For example, "boss, fast  air" splits into "boss", "fast" and "air", because
                // empty pieces between delimiters are dropped.
                _tagList = new List<string>(tags.Split(delimiters, StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                _tagList = new List<string>();
            }
        }

        return _tagList;
    } 
    
    public void ResetTagList ()
    {
        _tagList = null;
    }
}
