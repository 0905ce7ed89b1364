using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Level script that handles wave spawning in a Tower Defense mode
/// </summary>
public class SpawnManager : MonoBehaviour
{
    private static SpawnManager _instance;
    public static SpawnManager Instance { get { return _instance; } }


    [Tooltip("Number of waves to spawn (if < 1 then endless)")]
    public int totalWaves = 1;
    public List<BurstInfo> burstList;

    [Tooltip("Initial overlapPercent (percent of burst duration that another burst can overlap)")]
    [Range(0f, 1f)]
    public float baseOverlapPercent;

    [Tooltip("Initial burstDifficultyMin. If a burst's difficulty is less than this value, then it can be overlapped with another burst")]
    public float baseBurstDifficultyMin = 0.5f;

    [Tooltip("Increases burstDifficultyMin by this amount every wave")]
    public float burstDifficultyMinIncrement = 0.5f;

    [Tooltip("Increases overlapPercent by this amount every wave")]
    [Range(0f, 1f)]
    public float overlapPercentIncrement = 0.1f;

    [Tooltip("Initial waveDifficulty")]
    public float baseWaveDifficulty = 1;

    [Tooltip("Increases waveDifficulty by this amount every wave")]
    public float waveDifficultyIncrement = 0.5f;


    [Tooltip("Increases enemyHealthStat by this amount every wave")]
    public float enemyHealthIncrement = 0.5f;

    [Tooltip("Increases enemySpeedStat by this amount every wave")]
    public float enemySpeedIncrement = 0.1f;

    [Tooltip("Max value for enemySpeedStat")]
    public float enemySpeedCap = 0.25f;

    [Tooltip("If there is more than one spawn point unlocked, the spawn manager will not assign the same spawnpoint more than X times in a row")]
    public int sameSpawnPointMaxUses = 3;


    /// <summary>
    /// Kept sorted by waveIndex after Awake. GenerateWave uses the first entry whose waveIndex
    /// matches.
    /// </summary>
    public List<OverrideWave> overrideWaves;

    /// <summary>
    /// Filled from SpawnPoint.Start. Registration order is the order used when stepping to the
    /// "next" spawn point.
    /// </summary>
    List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();



    #region Unity callbacks
	
    // Called at the start of the application (after all objects are initialized), and before Start
    void Awake()
    {
        // Only the first SpawnManager to wake becomes Instance. A later one does not replace it,
        // and SpawnPoints register only with Instance.
        if (_instance == null)
        {
            _instance = this;
        }

        // Assign burst data
        AssignBurstData();

        // Sort override waves by wave index
        if (overrideWaves.Count > 1)
        {
            // List.Sort is not stable, so with duplicate waveIndex values it is not fixed which
            // entry GenerateWave finds.
            overrideWaves.Sort(SortOverrideWavesByIndex);
        }
    }

    // Called when the object is destroyed
    void OnDestroy()
    {
        // Clear only if this object is the registered instance, so destroying a second manager
        // leaves the first one reachable.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    #endregion


    #region Initialization

    /// <summary>
    /// Finds BurstData assets for this SpawnManager and assigns them to corresponding BurstInfos
    /// </summary>
    void AssignBurstData()
    {
        // A burstID with no matching BurstData leaves _data null. GetEligibleBursts later logs and
        // skips such entries.
        List<BurstData> publicBurstData = WaveSpawnerData.GetReference().bursts;
        foreach (BurstInfo burstInfo in burstList)
        {
            burstInfo._data = publicBurstData.Find(b => b.id == burstInfo.burstID);
        }
    }

    /// <summary>
    /// Called from the spawn point when it awakens
    /// </summary>
    /// <param name="sp"></param>
    public void RegisterSpawnPoint(SpawnPoint sp)
    {
        if (!_spawnPoints.Contains(sp))
        {
            _spawnPoints.Add(sp);
        }
    }

    #endregion


    #region Procedural Generation

    /// <summary>
    /// Generates a WaveInfo containing the enemies to spawn for wave
    /// </summary>
    /// <param name="waveIndex"></param>
    /// <param name="totalTime"></param>
    /// <returns></returns>
    public EnemyLevel.WaveInfo GenerateWave(int waveIndex, ref float totalTime)
    {
        // On entry totalTime is this wave's start time, and on return it has been advanced by the
        // wave's duration. On an early return spawnInfos is left as the WaveInfo constructs it and
        // totalTime is unchanged.
        EnemyLevel.WaveInfo thisWave = new EnemyLevel.WaveInfo();
        thisWave.waveStartTime = totalTime;


        float timeOffset = 0;
        SpawnPoint lastSp = null;
        int lastSpUses = 0;     // Count number of times this SpawnPoint was assigned


        // Check whether this wave is overridden
        OverrideWave overrideWave = overrideWaves.Find(w => w.waveIndex == waveIndex);
        bool waveIsOverridden = overrideWave != null;

        // Required bursts exist only on override waves.
        int numRequiredBursts = waveIsOverridden ? overrideWave.requiredBursts.Count : 0;
        int currRequiredBurstIndex = 0;


        // Get eligible spawn points for waveIndex
        var eligibleSpawnPoints = waveIsOverridden ? overrideWave.spawnPoints : GetEligibleSpawnPoints(waveIndex);
        // Override waves use their own spawnPoints list as it is, so waveUnlocked is not checked
        // for them.
        int numSpawnPts = eligibleSpawnPoints.Count;

        if (numSpawnPts == 0)
        {
            Debug.LogError("No eligible spawn points for wave " + waveIndex);
            return thisWave;
        }

        // Get eligible bursts for waveIndex
        var eligibleBursts = waveIsOverridden ? GetOverrideBursts(overrideWave.burstList) : GetEligibleBursts(waveIndex);

        // A wave with only required bursts may go ahead with no random bursts.
        if (eligibleBursts.Count == 0 && numRequiredBursts == 0)
        {
            Debug.LogError("No eligible bursts for wave " + waveIndex);
            return thisWave;
        }


        thisWave.spawnInfos = new List<EnemyLevel.WaveSpawnInfo>();


        // Calculate tunable variables
        float burstDifficultyMin = baseBurstDifficultyMin + waveIndex * burstDifficultyMinIncrement;
        // Only overlapPercent is capped. With base 0 and increment 0.1, wave 3 gives 0.3 and wave
        // 12 gives 1.
        float overlapPercent = Mathf.Min(baseOverlapPercent + waveIndex * overlapPercentIncrement, 1);
        // With the defaults, wave 4 targets 1 + 4 * 0.5 = 3.
        float targetDifficulty = baseWaveDifficulty + waveIndex * waveDifficultyIncrement;


        float difficultyCounter = 0;

        // Logging
        var waveLog = GUIDebugMenuManager.GetStringBuilder();
        waveLog.Append(waveIsOverridden ? "Overriding wave " : "Generating wave ");
        waveLog.AppendFormat("{0}: {1} eligible SpawnPoints and {2} eligible bursts, burstDifficultyMin {3}, targetDifficulty {4}", waveIndex, numSpawnPts, eligibleBursts.Count, burstDifficultyMin, targetDifficulty);


        // If there are bursts that are required to appear a minimu/maximum number of times,
        // calculate each one's targetUseCount.
        if (numRequiredBursts > 0)
        {
            var publicBurstData = WaveSpawnerData.GetReference().bursts;
            foreach (var requiredBurst in overrideWave.requiredBursts)
            {
                requiredBurst._data = publicBurstData.Find(b => b.id == requiredBurst.burstID);
                // Random.Range with ints excludes the upper bound, so +1 makes maxSpawn reachable.
                // With min 2 and max 4 it picks 2, 3 or 4.
                requiredBurst._targetUseCount = Random.Range(requiredBurst.minSpawn, requiredBurst.maxSpawn + 1);
                requiredBurst._currUseCount = 0;
            }
        }


        // Keep adding bursts until the target difficulty is exceeded
        while (difficultyCounter <= targetDifficulty)
        {
            // -1 lets the failure branch tell a required burst from a random one, so only random
            // ones are removed from eligibleBursts.
            int assignedIndex = -1;     // Will remain -1 for required bursts


            // Assign a burst
            BurstData burst = null;


            // Required bursts are placed first, in list order. Each is repeated until its
            // _targetUseCount before any random burst is picked.
            if (currRequiredBurstIndex < numRequiredBursts)
            {
                OverrideWaveBurstInfo waveBurst = overrideWave.requiredBursts[currRequiredBurstIndex];
                if (waveBurst._currUseCount >= waveBurst._targetUseCount)
                {
                    currRequiredBurstIndex++;
                    continue;
                }
                burst = waveBurst._data;
                waveBurst._currUseCount++;

                waveLog.AppendFormat("\nAssigning <color=magenta>required burst '{0}'</color>, currCount {1}, targetCount {2} (min {3}, max {4})", burst.displayName, waveBurst._currUseCount, waveBurst._targetUseCount, waveBurst.minSpawn, waveBurst.maxSpawn);

                // If we've reached the target, increase index by 1 to move on to the next burst in requiredBursts
                if (waveBurst._currUseCount >= waveBurst._targetUseCount)
                {
                    currRequiredBurstIndex++;
                }
            }
            else
            {
                if (eligibleBursts.Count == 0)
                {
                    break;
                }
                assignedIndex = Random.Range(0, eligibleBursts.Count);
                burst = eligibleBursts[assignedIndex];
            }





            // Assign spawn point
            int assignedSpIndex = Random.Range(0, numSpawnPts);
            // The pick starts at a random index. Any retries below step forward through the list
            // and wrap around.
            SpawnPoint assignedSp = eligibleSpawnPoints[assignedSpIndex];



            // Limit the number of times we use the same SpawnPoint (.Count > 1 check is due to a potential while(true) loop below)
            int numSpTries = numSpawnPts;
            // Only a point that would extend a streak already at the max is skipped. With max 3, a
            // fourth pick of the same point in a row moves to the next index and uses up one try.
            // Because of that lost try, the tag walk below never comes back to the skipped point.
            if (numSpawnPts > 1 && sameSpawnPointMaxUses > 0 && lastSp == assignedSp && lastSpUses == sameSpawnPointMaxUses)
            {
                waveLog.AppendFormat("\n<color=yellow>Reached max uses ({0}) for same spawnPoint {1}; skipping...</color>", sameSpawnPointMaxUses, assignedSp.name);

                numSpTries--;
                assignedSpIndex = (assignedSpIndex + 1) % numSpawnPts;   // Try next SpawnPoint in the list
                assignedSp = eligibleSpawnPoints[assignedSpIndex];
            }



            // Ensure we don't use a spawnPoint with disableTags that match the burst's tags
            while (numSpTries > 0 && assignedSp.MatchesDisableTags(burst.GetTagList()))
            {
                numSpTries--;
                assignedSpIndex = (assignedSpIndex + 1) % numSpawnPts;   // Try next SpawnPoint in the list
                waveLog.AppendFormat("\n<color=yellow>Skipping spawnPoint {0} because it matches the burst's ({1}) disable tags list</color>", assignedSp.name, burst.displayName);
                assignedSp = eligibleSpawnPoints[assignedSpIndex];
            }



            // No SpawnPoints were able to provide enemies for this burst
            if (numSpTries == 0)
            {
                // Only remove from eligible list if it's not a required burst
                if (assignedIndex > -1)
                {
                    waveLog.AppendFormat("\n<color=yellow>Unable to find eligible SpawnPoint for burst {0} with tags {1}</color>", burst.displayName, burst.tags);
                    // A random burst that fits no spawn point is dropped for the rest of this wave
                    // only, since the list is rebuilt on every call.
                    eligibleBursts.RemoveAt(assignedIndex);

                    if (eligibleBursts.Count == 0)      // We ran out of bursts to spawn!
                    {
                        Debug.LogWarning("Ran out of eligible bursts");
                        break;
                    }
                }
                else
                {
                    // Skip past this required burst
                    currRequiredBurstIndex++;
                    // A required burst is skipped for good, even if its target count was not
                    // reached.
                    waveLog.AppendFormat("\n<color=yellow>Unable to find eligible SpawnPoint for required burst {0} with tags {1}</color>", burst.displayName, burst.tags);
                }

                // No difficulty is added here. Each pass through this branch removes a burst or
                // advances the required index, so the loop still moves on.
                continue;
            }
            else
            {
                // SpawnPoint streak
                if (assignedSp != lastSp)
                {
                    // lastSpUses counts consecutive picks of lastSp and feeds the streak limit
                    // above.
                    lastSp = assignedSp;
                    lastSpUses = 1;
                }
                else
                {
                    lastSpUses++;
                }



                // Loop through the selected burst's enemies array and create a WaveSpawnInfo for each one in wave
                foreach (var enemySpawnInfo in burst.enemies)
                {
                    var spawnInfo = new EnemyLevel.WaveSpawnInfo();

                    spawnInfo.enemyName = enemySpawnInfo.enemyPrefab.name;
                    spawnInfo._enemyPrefab = enemySpawnInfo.enemyPrefab;
                    spawnInfo.spawnPointName = assignedSp.name;
                    spawnInfo._spawnPoint = assignedSp.transform;
                    // Times are relative to the wave start. waveStartTime holds the absolute
                    // start.
                    spawnInfo.spawnTime = timeOffset + enemySpawnInfo.timeOffset;

                    thisWave.spawnInfos.Add(spawnInfo);
                }


                // Calculate the burst's duration, this array is already sorted by timeOffset in ascending order in the inspector
                float burstDuration = burst.enemies[burst.enemies.Count - 1].timeOffset;


                // Increment difficulty
                difficultyCounter += burst.difficulty;
                waveLog.AppendFormat("\nAdded burst {0}, spawnPoint {1} (streak: {2}), current difficulty {3}, time {4}, duration {5}", burst.displayName, assignedSp.name, lastSpUses, difficultyCounter, timeOffset, burstDuration);


                // If we didn't reach the min difficulty for the current burst, keep adding bursts until we do
                if (numSpawnPts > 1 && burst.difficulty < burstDifficultyMin)
                {
                    waveLog.AppendFormat("\nAttempting to add overlapping bursts (difficulty {0} < {1})", burst.difficulty, burstDifficultyMin);

                    // SpawnPoints that were not used for the current burst
                    List<SpawnPoint> eligibleOverlapSpawnPts = new List<SpawnPoint>(eligibleSpawnPoints);
                    eligibleOverlapSpawnPts.Remove(assignedSp);
                    // May raise difficultyCounter and lengthen burstDuration through the ref
                    // arguments.
                    TryAddOverlappingBursts(burst.difficulty, burstDifficultyMin, timeOffset, overlapPercent, thisWave, eligibleBursts, eligibleOverlapSpawnPts, waveLog, ref difficultyCounter, ref burstDuration);
                }


                // Adjust timeOffset for next iteration
                timeOffset += burstDuration + burst.nextBurstDelay;
            }
        }


        // The last burst's nextBurstDelay is included, so it also spaces this wave from the next
        // one.
        totalTime += timeOffset;


        Debug.Log(waveLog.ToString());

        if (thisWave.spawnInfos.Count == 0)
        {
            Debug.LogError("No enemies were added. Please check that selected enemies can spawn from available spawn points. See Console for details.");
        }
        else
        {
            // Log selection results
            waveLog.Length = 0;     // Empty string builder
            waveLog.AppendFormat("Finished generating waveIndex {0}. Actual difficulty {1} (target {2}), wave duration {3}, total time {4}", waveIndex, difficultyCounter, targetDifficulty, timeOffset, totalTime);
            foreach (var info in thisWave.spawnInfos)
            {
                waveLog.AppendFormat("\n    {0}s: {1} at {2}", info.spawnTime, info.enemyName, info.spawnPointName);
            }
            Debug.Log(waveLog.ToString());
        }


        return thisWave;
    }

    /// <summary>
    /// Returns spawn points whose waveUnlocked is <= waveIndex
    /// </summary>
    /// <param name="waveIndex"></param>
    /// <returns></returns>
    List<SpawnPoint> GetEligibleSpawnPoints(int waveIndex)
    {
        // Keeps registration order, which the retry stepping depends on.
        var results = new List<SpawnPoint>();
        foreach (var sp in _spawnPoints)
        {
            if (sp.waveUnlocked <= waveIndex)
            {
                results.Add(sp);
            }
        }
        return results;
    }

    /// <summary>
    /// Returns bursts from burstList that are unlocked for waveIndex
    /// </summary>
    /// <param name="waveIndex"></param>
    /// <returns></returns>
    List<BurstData> GetEligibleBursts(int waveIndex)
    {
        var results = new List<BurstData>();
        foreach (var burstInfo in burstList)
        {
            if (burstInfo.waveUnlocked <= waveIndex)
            {
                var burstData = burstInfo._data;
                if (burstData == null)
                {
                    Debug.Log("<color=red>null burst data</color>, id " + burstInfo.burstID + ", waveUnlocked " + burstInfo.waveUnlocked);
                    continue;
                }

                // Written back into the shared BurstData so the default holds for later waves. A
                // zero difficulty would never raise difficultyCounter, and the generation loop
                // would not end.
                if (burstData.difficulty <= 0)
                {
                    Debug.LogWarning("Burst '" + burstData.displayName + "' difficulty is <= 0; defaulting to 1");
                    burstData.difficulty = 1;
                }

                results.Add(burstData);
            }
        }
        return results;
    }

    /// <summary>
    /// Returns the list of bursts found in <overrideBurstList>
    /// </summary>
    /// <param name="overrideBurstList"></param>
    /// <returns></returns>
    List<BurstData> GetOverrideBursts(List<short> overrideBurstList)
    {
        // Like GetEligibleBursts, entries with null data are skipped and a non-positive
        // difficulty defaults to 1.
        var publicBurstData = WaveSpawnerData.GetReference().bursts;

        var results = new List<BurstData>();
        foreach (var burstID in overrideBurstList)
        {
            // Find BurstData by its ID and store in list
            var burst = publicBurstData.Find(b => b.id == burstID);
            if (burst == null)
            {
                Debug.Log("<color=red>null burst data</color>, id " + burstID);
                continue;
            }

            if (burst.difficulty <= 0)
            {
                Debug.LogWarning("Burst '" + burst.displayName + "' difficulty is <= 0; defaulting to 1");
                burst.difficulty = 1;
            }

            results.Add(burst);
        }

        return results;
    }

    /// <summary>
    /// Assigns another SpawnPoint/burst to be added to the current wave until given burstDifficulty >= burstDifficultyMin
    /// </summary>
    /// <param name="burstDifficulty"></param>
    /// <param name="burstDifficultyMin"></param>
    /// <param name="burstStartTime"></param>
    /// <param name="overlapPercent"></param>
    /// <param name="wave"></param>
    /// <param name="eligibleBursts"></param>
    /// <param name="eligibleOverlapSpawnPts"></param>
    /// <param name="waveLog"></param>
    /// <param name="currDifficulty"></param>
    /// <param name="currBurstDuration"></param>
    void TryAddOverlappingBursts(float burstDifficulty, float burstDifficultyMin, float burstStartTime, float overlapPercent, EnemyLevel.WaveInfo wave, List<BurstData> eligibleBursts, List<SpawnPoint> eligibleOverlapSpawnPts, StringBuilder waveLog, ref float currDifficulty, ref float currBurstDuration)
    {
        // Counts the base burst plus the stacked ones. With base 0.5 and min 1.5, one stacked
        // burst of 1 brings it to 1.5 and stacking stops.
        float overlapDifficulty = burstDifficulty;
        int numStackedBursts = 0;

        // Each stacked burst takes one spawn point out of the list, so there is at most one stack
        // per remaining point.
        while (overlapDifficulty < burstDifficultyMin && eligibleOverlapSpawnPts.Count > 0 && eligibleBursts.Count > 0)
        {
            // Select a random burst to stack
            int assignedIndex = Random.Range(0, eligibleBursts.Count);
            var burst = eligibleBursts[assignedIndex];

            // Select a random SpawnPoint
            int numSpTries = eligibleOverlapSpawnPts.Count;
            int assignedSpIndex = Random.Range(0, numSpTries);
            SpawnPoint assignedSp = eligibleOverlapSpawnPts[assignedSpIndex];

            // Ensure we don't use a spawnPoint with disableTags that match the burst's tags
            while (numSpTries > 0 && assignedSp.MatchesDisableTags(burst.GetTagList()))
            {
                numSpTries--;
                assignedSpIndex = (assignedSpIndex + 1) % eligibleOverlapSpawnPts.Count;   // Try next SpawnPoint in the list
                assignedSp = eligibleOverlapSpawnPts[assignedSpIndex];
            }



            // No SpawnPoints were able to provide enemies for this burst
            if (numSpTries == 0)
            {
                waveLog.AppendFormat("\n<color=yellow>Unable to find eligible SpawnPoint for overlapping burst {0} with tags {1}</color>", burst.displayName, burst.tags);
                // One failed fit ends all stacking instead of trying another burst.
                break;
            }

            // Prevent re-using the same SpawnPoint for two different bursts
            eligibleOverlapSpawnPts.Remove(assignedSp);



            // Increment difficulty
            currDifficulty += burst.difficulty;
            overlapDifficulty += burst.difficulty;


            // Add this burst
            float burstTimeOffset = burstStartTime + currBurstDuration * (1 - overlapPercent);
            foreach (var enemySpawnInfo in burst.enemies)
            {
                var spawnInfo = new EnemyLevel.WaveSpawnInfo();

                spawnInfo.enemyName = enemySpawnInfo.enemyPrefab.name;
                spawnInfo._enemyPrefab = enemySpawnInfo.enemyPrefab;
                spawnInfo.spawnPointName = assignedSp.name;
                spawnInfo._spawnPoint = assignedSp.transform;
                spawnInfo.spawnTime = burstTimeOffset + enemySpawnInfo.timeOffset;

                wave.spawnInfos.Add(spawnInfo);
            }


            // Calculate the burst's duration, this array is already sorted by timeOffset in ascending order in the inspector
            float burstDuration = burst.enemies[burst.enemies.Count - 1].timeOffset;
            // The caller adds this to timeOffset, so the next burst waits for the longest of the
            // stacked bursts.
            currBurstDuration = Mathf.Max(currBurstDuration, burstDuration);

            numStackedBursts++;
            waveLog.AppendFormat("\nAdded overlapping burst {0}, spawnPoint {1}, time {2}, burst difficulty {3}", burst.displayName, assignedSp.name, burstTimeOffset, overlapDifficulty);
        }

        // Sort the wave spawn infos by time
        if (numStackedBursts > 0)
        {
            // Stacked enemies are appended after the base burst yet may spawn earlier, so the
            // whole list is re-sorted. List.Sort is not stable, so equal spawn times may change
            // order.
            wave.spawnInfos.Sort(SortBySpawnTime);
        }
    }



    int SortBySpawnTime(EnemyLevel.WaveSpawnInfo x, EnemyLevel.WaveSpawnInfo y)
    {
        return x.spawnTime.CompareTo(y.spawnTime);
    }


    int SortOverrideWavesByIndex(OverrideWave x, OverrideWave y)
    {
        return x.waveIndex.CompareTo(y.waveIndex);
    }

    
    /// <summary>
    /// Returns the increased health stat value for the given wave index
    /// </summary>
    /// <param name="waveIndex"></param>
    /// <returns></returns>
    public int GetEnemyHealthStat(int waveIndex)
    {
        // Mathf.RoundToInt rounds halves to the even number. With increment 0.5, wave 3 gives 1.5
        // and rounds to 2, and wave 5 gives 2.5 and also rounds to 2.
        return Mathf.RoundToInt(waveIndex * enemyHealthIncrement);
    }

    /// <summary>
    /// Returns the increased speed stat value for the given wave index
    /// </summary>
    /// <param name="waveIndex"></param>
    /// <returns></returns>
    public float GetEnemySpeedStat(int waveIndex)
    {
        // With increment 0.1 and cap 0.25, wave 2 gives 0.2 and wave 3 gives 0.25.
        return Mathf.Min(waveIndex * enemySpeedIncrement, enemySpeedCap);
    }

    #endregion




    #region Wave override

    /// <summary>
    /// Replaces random selection for the wave whose waveIndex matches. _currUseCount and
    /// _targetUseCount on requiredBursts are written during generation.
    /// </summary>
    [System.Serializable]
    public class OverrideWave
    {
        public int waveIndex;
        [BurstID] public List<short> burstList;         // Only select bursts from this list
        public List<OverrideWaveBurstInfo> requiredBursts;
        public List<SpawnPoint> spawnPoints;            // Only spawn bursts using these spawn points
    }

    #endregion




}
