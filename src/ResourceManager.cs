/*
 * Decides when resource spawners start spawning and keeps track of the resources they produce.
 * Tower-defense spawners are held in inactive and active lists, and exploration spawners are held
 * per resource type. Spawners report back through ResourceGone, and resources through
 * RegisterResource and UnregisterResource. Start runs DoInit, which waits for heroes, works out
 * which resource types heroes can use and so which TD spawners may fire, hooks the level's wave
 * and phase events, and starts the exploration loop unless tower defense is already under way.
 * When tower defense starts, exploration spawning stops and the timed TD loop takes over.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Random = UnityEngine.Random;

public class ResourceManager : Singleton<ResourceManager>
{
    /// <summary>
    /// When RegisterResource pushes the count past this, the oldest registered resource is
    /// destroyed.
    /// </summary>
    const int kMaxActiveResources = 100;

    /// <summary>
    /// All resource spawners parented to this transform are managed as TD resources
    /// </summary>
    [Tooltip("All resource spawners parented to this transform are managed as TD resources")]
    public Transform resourceAnchor;


    /// <summary>
    /// Alternative to resourceAnchor: any resources that are parented to this tilesystem are managed as TD resources
    /// </summary>
    [Tooltip("Alternative to resourceAnchor: any resources that are parented to this tilesystem are managed as TD resources")]
    public Transform tdTilesystemTransform;


    /// <summary>
    /// The base wait between TD spawns, and also the wait before checking again when no spawner is
    /// free or the active cap is reached.
    /// </summary>
    public float spawnPeriod;
    /// <summary>
    /// When true, the timed TD loop is never started; instead, every inactive TD spawner is started
    /// at each player phase.
    /// </summary>
    public bool activateAllResourcesInPlayerPhase = true;
    /// <summary>
    /// Values above -1 turn on a per-wave cap. The TD loop ends when the spawn count, raised before
    /// the check, equals this value, and it starts again at the next wave.
    /// </summary>
    public int resourceSpawnLimitPerWave = 10;
    /// <summary>
    /// Every eachSpawnNumber-th TD spawn is followed by the plain spawnPeriod wait; the others add
    /// a random 1 to 2 seconds.
    /// </summary>
    public int eachSpawnNumber;
    /// <summary>
    /// Cap on the number of TD spawners in the active list; the TD loop waits while the cap is
    /// reached.
    /// </summary>
    public int maxSpawnNumber;
    [NonSerialized]
    public bool isResourceMagnetItemDamageEnabled = true;

    public event Action<int> activeResourcesChangedEvent;

    protected int spawnCounter = 0;

    bool _isWaveLimitActive = false;
    int _tdResourceSpawnCount = 0;

    Coroutine _tdSpawnCoroutine;
    Coroutine _explorationSpawnCoroutine;

    const float spawnStepTime = 0.5f;

    // All spawners by resource type
    Dictionary<ResourceTypes, List<FlowerBase>> _allExplorationSpawners = new Dictionary<ResourceTypes, List<FlowerBase>>();
    // Spanwers which are available for spawning at the moment
    Dictionary<ResourceTypes, List<FlowerBase>> _activeExplorationSpawners = new Dictionary<ResourceTypes, List<FlowerBase>>();
    // Inactive spawners with compatible resource types
    protected List<FlowerBase> _inactiveTdSpawners = new List<FlowerBase>();
    // Active spawners
    protected List<FlowerBase> _activeTdSpawners = new List<FlowerBase>();
    // All active resources
    List<Resource> _activeResources = new List<Resource>();

    /// <summary>
    /// Resource types some hero can spend: Heart and Chip, plus each cost type of the heroes'
    /// place-item skills.
    /// </summary>
    List<ResourceTypes> _heroUsableResourceTypes = new List<ResourceTypes>();
    /// <summary>
    /// Inactive TD spawners that the TD loop and start-up spawning may start;
    /// UpdateHeroUsableResources rebuilds this list.
    /// </summary>
    List<FlowerBase> _allowedTdFlowers = new List<FlowerBase>();

#region Unity Lifecycle

    protected override void Awake()
    {
        base.Awake();

        // Without an anchor no TD spawners are gathered here, but RegisterResourceSpawner can
        // still add TD spawners found under tdTilesystemTransform.
        if (resourceAnchor == null) {
            Debug.LogWarning(name + ": resourceAnchor is not set (non-TD level?)");
            return;
        }

        // Every FlowerBase below the anchor, nested ones included, is marked as TD and starts in
        // the inactive list.
        var allSpawners = resourceAnchor.GetComponentsInChildren<FlowerBase>();
        foreach (var spawner in allSpawners) {
            spawner.SetIsTdResource(true);
            _inactiveTdSpawners.Add(spawner);
        }

        Debug.Log(this + ": controlling " + allSpawners.Length + " resource spawners for TD");
    }

    void Start()
    {
        StartCoroutine(DoInit());
    }

    IEnumerator DoInit()
    {
        List<Hero> heroes = HeroManager.S.heroes;

        // Polls each frame because the hero-usable types are built from the heroes in this list.
        while (heroes.Count < 1) {
            yield return null;
        }

        InitHeroUsableResources();
        UpdateHeroUsableResources();

        foreach (var hero in heroes) {
            hero.skillsUpdatedEvent += UpdateHeroUsableResources;
        }

        // Listen for TD start to switch/cancel
        var enemyLevelManager = EnemyLevelManager.S;
        var enemyLevel = enemyLevelManager != null ? enemyLevelManager.enemyLevel : null;
        if (enemyLevel != null) {
            if (resourceSpawnLimitPerWave > -1) {
                _isWaveLimitActive = true;
                enemyLevel.WaveStartedEvent += OnWaveStarted;
            }

            // TRIGGER mode has no player phase, so the setting is turned off and timed TD spawning
            // is used instead.
            if (activateAllResourcesInPlayerPhase && enemyLevel.tdMode == TDModes.TRIGGER) {
                Debug.LogWarning(
                    "activateAllResourcesInPlayerPhase is set, but there is no player phase with tdMode TDModes.TRIGGER. "
                    + "Spawning on TD start instead.");
                activateAllResourcesInPlayerPhase = false;
            }

            // If TD is already running, the TD loop starts now; otherwise it waits for the start
            // event.
            if (enemyLevel.isTowerDefenseStarted)
            {
                StartTdSpawn();
            }
            else
            {
                enemyLevel.TowerDefenseStartedEvent += OnTowerDefenseStarted;
            }

            if (activateAllResourcesInPlayerPhase) {
                enemyLevel.PlayerPhaseStartEvent += OnPlayerPhaseStarted;
            }
        }

        // Only start exploration spawners if we are not already in TD
        if (enemyLevel == null || !enemyLevel.isTowerDefenseStarted) {
            _explorationSpawnCoroutine = StartCoroutine(SpawnExplorationResources());
        }
        GameManager.S.exitLevelEvent += OnExitLevel;
    }

    void OnExitLevel(string ignore)
    {
        // Unsubscribes itself and stops both spawn loops, clearing their handles so StartTdSpawn
        // can start a fresh TD loop later.
        GameManager.S.exitLevelEvent -= OnExitLevel;
        if (_explorationSpawnCoroutine != null)
        {
            StopCoroutine(_explorationSpawnCoroutine);
            _explorationSpawnCoroutine = null;
        }
        if (_tdSpawnCoroutine != null)
        {
            StopCoroutine(_tdSpawnCoroutine);
            _tdSpawnCoroutine = null;
        }
    }

#endregion

    protected void OnTowerDefenseStarted() {
        // Cancel exploration spawners if we enter TD
        if (_explorationSpawnCoroutine != null) {
            StopCoroutine(_explorationSpawnCoroutine);
            _explorationSpawnCoroutine = null;
        }

        StartTdSpawn();
    }

    protected void StartTdSpawn()
    {
        // The handle check keeps only one TD loop running. The loop clears the handle when it ends
        // at the wave limit, which lets OnWaveStarted start it again.
        if (!activateAllResourcesInPlayerPhase && _tdSpawnCoroutine == null)
        {
            _tdSpawnCoroutine = StartCoroutine(SpawnTdResources());
        }
    }

    void OnPlayerPhaseStarted( int waveIndex )
    {
        // We don't manage timing, but just switch all inactive spawners to active
        foreach (var spawner in _inactiveTdSpawners) {
            spawner.StartSpawn();
            _activeTdSpawners.Add( spawner );
        }
        _inactiveTdSpawners.Clear();
    }

#region Active Spawner Management

    IEnumerator SpawnTdResources()
    {
        // Coroutines keep running on a disabled component, so the loop checks enabled itself.
        while( this.enabled ) {
            int numAvailable = _inactiveTdSpawners.Count;
            if (numAvailable == 0 || _activeTdSpawners.Count >= maxSpawnNumber) {
                yield return new WaitForSeconds(spawnPeriod);
                continue;
            }

            int flowerIndex = Random.Range(0, numAvailable);
            FlowerBase flowerBase = _inactiveTdSpawners[ flowerIndex ];
            // A random pick that is not in the allowed list is retried one frame later with a new
            // random pick.
            if (!_allowedTdFlowers.Contains(flowerBase)) {
                yield return null;
                continue;
            }

            flowerBase.StartSpawn();
            _inactiveTdSpawners.RemoveAt( flowerIndex );
            _activeTdSpawners.Add( flowerBase );
            ++spawnCounter;

            ++_tdResourceSpawnCount;
            // With a limit of 10, the tenth spawn of the wave logs and breaks out, leaving TD
            // spawning idle until OnWaveStarted.
            if (_isWaveLimitActive && _tdResourceSpawnCount == resourceSpawnLimitPerWave) {
                Debug.Log("Reached spawn limit for current wave, " + _tdResourceSpawnCount);
                break;
            }

            float nextSpawnTime = spawnPeriod;
            // With eachSpawnNumber 3, the first and second spawns wait spawnPeriod plus 1 to 2
            // seconds, and the third waits only spawnPeriod and resets the counter.
            if (spawnCounter == eachSpawnNumber) {
				spawnCounter = 0;
			} else {
                nextSpawnTime += Random.Range(1f, 2f);
			}
			yield return new WaitForSeconds (nextSpawnTime);
		}
        // Clearing the handle after the loop ends lets StartTdSpawn begin a new one.
        _tdSpawnCoroutine = null;
    }

    /// <summary>
    /// Called by a resource spawner if its resource has been collected or has timed out
    /// </summary>
    /// <param name="spawner">The spawner that emitted the resource</param>
    public void ResourceGone(FlowerBase spawner)
    {
        // A returned TD spawner goes back to the inactive list, where the TD loop can pick it
        // again. An exploration spawner leaves its type's active list, so the exploration loop may
        // start it again.
        if (spawner.isTdResource) {
            _activeTdSpawners.Remove( spawner );
            _inactiveTdSpawners.Add( spawner );
        }
        else if (_activeExplorationSpawners.ContainsKey( spawner.resourceType )) {
            _activeExplorationSpawners[ spawner.resourceType ].Remove( spawner );
        }
    }

    /// <summary>
    /// Called by a resource if it is spawned to keep track of all active resources
    /// </summary>
    /// <param name="resource">An active resource</param>
    public void RegisterResource(Resource resource)
    {
        _activeResources.Add(resource);

        if (activeResourcesChangedEvent != null) {
            activeResourcesChangedEvent(_activeResources.Count);
        }

        // Resources are appended, so index 0 is the oldest. Only its GameObject is destroyed here;
        // its list entry stays until UnregisterResource is called for it.
        if (_activeResources.Count > kMaxActiveResources) {
            Debug.LogWarning("Reached kMaxActiveResources " + kMaxActiveResources + ", removing oldest");
            Destroy(_activeResources[0].gameObject);
        }
    }

    /// <summary>
    /// Called by a resource that is to be removed (resource was collected or is fading away)
    /// </summary>
    /// <param name="resource"></param>
    public void UnregisterResource(Resource resource)
    {
        _activeResources.Remove(resource);

        if (activeResourcesChangedEvent != null) {
            activeResourcesChangedEvent(_activeResources.Count);
        }
    }

    public List<Resource> GetActiveResources()
    {
        // Returns the live list, so callers see later changes, and any changes they make affect
        // this manager.
        return _activeResources;
    }

    public void DestroyActiveResources()
    {
        int cnt = _activeResources.Count;
        for (int i = cnt - 1; i > -1; --i) {
            Destroy(_activeResources[i].gameObject);
        }
    }

    /// <summary>
    /// Adds a new resource spawner to the exploration spawners of its resource type,
    /// or to the TD spawners if it is parented to the TD tilesystem.
    /// </summary>
    /// <param name="spawner">The new spawner</param>
    public void RegisterResourceSpawner(FlowerBase spawner)
    {
        // TD spawners are already tracked, so they are skipped.
        if (spawner.isTdResource) {
            return;
        }

        // Any resources that are in our TD tilesystem are counted as TD resources and not exploration resources
        if (tdTilesystemTransform != null && spawner.transform.IsChildOf(tdTilesystemTransform)) {
            spawner.SetIsTdResource(true);
            _inactiveTdSpawners.Add(spawner);
            return;
        }

        ResourceTypes type = spawner.resourceType;

        List<FlowerBase> spawners;
        // The first spawner of a type creates that type's entries in both dictionaries, keeping
        // their keys the same. The exploration loops rely on this when they look up the active
        // list by each key of the full list.
        if (!_allExplorationSpawners.ContainsKey(type)) {
            spawners = new List<FlowerBase>();
            spawners.Add(spawner);
            _allExplorationSpawners.Add(type, spawners);
            var activeSpawners = new List<FlowerBase>();
            _activeExplorationSpawners.Add( type, activeSpawners );
        }
        else {
            spawners = _allExplorationSpawners[type];
            if (spawners.Contains(spawner)) {
                return;
            }

            spawners.Add(spawner);
        }
    }

    public void UnregisterResourceSpawner(FlowerBase spawner)
    {
        if (spawner.isTdResource) {
            return;
        }

        ResourceTypes type = spawner.resourceType;
        if (!_allExplorationSpawners.ContainsKey(type)) {
            return;
        }

        var spawners = _allExplorationSpawners[type];
        int idx = spawners.IndexOf(spawner);
        // Removes the spawner from both the full and the active list; a type's emptied lists stay
        // in the dictionaries.
        if (idx > -1) {
            spawners.RemoveAt(idx);
            _activeExplorationSpawners[ type ].Remove( spawner );
        }
    }

#endregion

    void OnWaveStarted( int waveIndex )
    {
        // Resets the per-wave spawn count and restarts the TD loop if the limit ended it.
        _isWaveLimitActive = true;
        _tdResourceSpawnCount = 0;

        StartTdSpawn();
    }

    void InitHeroUsableResources()
    {
        StringBuilder builder = GUIDebugMenuManager.GetStringBuilder();

        // Hearts and Chips are useable by all heroes
        _heroUsableResourceTypes.Add(ResourceTypes.Heart);
        _heroUsableResourceTypes.Add(ResourceTypes.Chip);

        var heroes = HeroManager.S.heroes;
        // For each hero, walks its unlockable skill IDs. Each non-blank ID must be a key of the
        // skill map, since the dictionary indexer throws otherwise.
        foreach (var hero in heroes) {
            List<short> playerUnlockedSkills = hero.heroData.unlockableSkills;
            var skillIDToDataMap = InventoryManager.GetSkillIDToDataMap();

            foreach (var skillID in playerUnlockedSkills) {
                if (skillID == InventoryItem.noID) {
                    builder.AppendFormat("\n<color=yellow>{0}: HeroData.unlockedSkills contains blank entry</color>",
                        hero.name);
                    continue;
                }
                // Only place-item skills count. Skills with a fusion recipe are skipped, and each
                // cost type of the rest is added once.
                var placeSkill = skillIDToDataMap[skillID] as PlaceItemSkill;
                if (placeSkill == null) {
                    continue;
                }

                if (placeSkill.fusionRecipe != null && placeSkill.fusionRecipe.Length > 0) {
                    continue;
                }
                List<ItemCost> reqItems = placeSkill.requiredItems;
                foreach (var cost in reqItems) {
                    // Heart and Chip are useable by all heroes (see above)
                    if (_heroUsableResourceTypes.Contains(cost.itemCostType)) {
                        continue;
                    }
                    _heroUsableResourceTypes.Add(cost.itemCostType);
                    builder.AppendFormat("\n{0} {1} ({2})",
                        placeSkill.GetEditorName(), cost.itemCostType, hero.name);
                }
            }
        }

        Debug.Log("Updated hero-usable ResourceTypes(" + _heroUsableResourceTypes.Count + "):" + builder);
    }

    void UpdateHeroUsableResources()
    {
        StringBuilder builder = GUIDebugMenuManager.GetStringBuilder();

        _allowedTdFlowers.Clear();
        // Go through inactive spawners and check if someone has the skill to use the dropped resource
        foreach (var spawner in _inactiveTdSpawners) {
            // Spawners that are not boulders are always allowed, with a warning in the log.
            // Boulders are allowed only when some hero can use their resource type, and only
            // spawners inactive at this moment are considered.
            var boulder = spawner as ResourceBoulderFadeinType;
            if (boulder == null) {
                builder.AppendFormat("\n<color=yellow>non-boulder resource {0}</color>", spawner);
            }
            else if (!_heroUsableResourceTypes.Contains(boulder.resourceType)) {
                continue;
            }

            builder.AppendFormat("\n    {0}", spawner);
            _allowedTdFlowers.Add(spawner);
        }

        Debug.Log("Updated allowed TD flowers(" + _allowedTdFlowers.Count + "):" + builder);
    }

    /// <summary>
    /// Used for example for the magnet item to only collect drops that are compatible with the current hero
    /// </summary>
    /// <param name="dropPrefab">Drop that might be collected by the magnet</param>
    public bool IsDroppabledResource(GameObject dropPrefab)
    {
        // A prefab without a Resource component counts as droppable; one with it counts only if
        // its resource type is hero-usable.
        var resource = dropPrefab.GetComponent<Resource>();
        if (resource != null) {
            var resourceType = resource.resource;
            return _heroUsableResourceTypes.Contains(resourceType);
        }

        return true;
    }

#region Exploration Spawners

    IEnumerator SpawnResourcesOnStart()
    {
        UpdateHeroUsableResources();

        // With per-phase activation, TD spawners are left for OnPlayerPhaseStarted.
        if (!activateAllResourcesInPlayerPhase) {
            int size = _inactiveTdSpawners.Count;
            for( int i = 0; i < size; ++i ) {
                var spawner = _inactiveTdSpawners[i];
                if( !spawner.isSpawnAtStart || !_allowedTdFlowers.Contains(spawner) ) {
                    continue;
                }

                spawner.StartSpawn();
                _inactiveTdSpawners.Remove( spawner );
                _activeTdSpawners.Add(spawner);
                // Removing at i shifts the next spawner into slot i, so size and i are stepped
                // back to visit it. For example, with [A, B] and A started, B is checked next at
                // index 0.
                --size;
                --i;
            }
        }

        // Iterates a copy, so spawners registered during the frame yields do not break
        // enumeration. Each resource type gets its own frame, with its spawners started nearest to
        // the player first.
        foreach (var pair in new Dictionary<ResourceTypes, List<FlowerBase>>(_allExplorationSpawners)) {
            var spawnerList = pair.Value;
            var activeList = _activeExplorationSpawners[ pair.Key ];

            spawnerList.Sort(SortByDistanceToPlayer);

            foreach (var spawner in spawnerList) {
                if (!spawner.isSpawnAtStart) {
                    continue;
                }

                spawner.StartSpawn();
                activeList.Add( spawner );
            }

            yield return null;
        }
    }

    IEnumerator SpawnExplorationResources()
    {
        yield return SpawnResourcesOnStart();

        // Wait for everything to be set up
        while (CameraManager.S == null || GameManager.S == null) {
            yield return null;
        }
        var p1Info = GameManager.S.GetPlayerInfo(0);
        while (p1Info.currHero == null) {
            yield return null;
        }

        // Goes through a copy of the resource types one at a time, so a type that registers meanwhile
        // joins on the next round, and takes a new copy each frame once it reaches the end.
        var it = new Dictionary<ResourceTypes, List<FlowerBase>>(_allExplorationSpawners).GetEnumerator();
        while (this.enabled) {
            if (!it.MoveNext()) {
                yield return null;
                it = new Dictionary<ResourceTypes, List<FlowerBase>>(_allExplorationSpawners).GetEnumerator();
                continue;
            }

            var pair = it.Current;
            ResourceTypes resourceType = pair.Key;
            // A resource of this type that will fade out is still around, so this type is skipped
            // for now after a half-second wait.
            if (_activeResources.Find(ar => ar.resource == resourceType && ar.willFadeOut) != null) {
                yield return new WaitForSeconds(spawnStepTime);
                continue;
            }

            var spawners = pair.Value;
            var activeList = _activeExplorationSpawners[ resourceType ];

            // Both lists are sorted nearest to the player first, so the visibility checks below
            // can stop at the first off-screen spawner.
            spawners.Sort(SortByDistanceToPlayer);
            activeList.Sort(SortByDistanceToPlayer);

            int numActiveInRange = 0;
            // Counts active spawners on screen from the nearest outward, stopping at the first one
            // that is not visible.
            foreach (var activeSpawner in activeList) {
                if (!CameraManager.S.IsPointVisible(activeSpawner.transform.position)) {
                    break;
                }

                ++numActiveInRange;
            }

            for (int i = 0; i < spawners.Count;) {
                var fb = spawners[i++];

                bool isPointVisible = CameraManager.S.IsPointVisible( fb.transform.position );
                // Ends this type's walk at the first off-screen spawner; farther ones in the
                // sorted order are not checked this round.
                if (!isPointVisible) {
                    yield return new WaitForSeconds(spawnStepTime);
                    break;
                }

                if( activeList.Contains( fb) ) {
                    yield return new WaitForSeconds(spawnStepTime);
                    continue;
                }

                // The spawner decides from the count of visible active spawners, and each start
                // raises that count for the next candidate. For example, with one active spawner
                // on screen, the next checked spawner is asked with 1 and, if started, the one
                // after it with 2.
                if (fb.IsSpawnNeeded(numActiveInRange)) {
                    fb.StartSpawn();
                    activeList.Add(fb);
                    ++numActiveInRange;
                }

                // Every candidate costs half a second, so spawning for one type spreads over
                // several seconds.
                yield return new WaitForSeconds(spawnStepTime);
            }
        }
    }

    /// <summary>
    /// Comparison function to sort spawner by distance to active player.
    /// </summary>
    /// <param name="x1">First spawner</param>
    /// <param name="x2">Second spawner</param>
    /// <returns><see cref="IComparer{T}.Compare"/></returns>
    private int SortByDistanceToPlayer(FlowerBase x1, FlowerBase x2)
    {
        // Needs player 0 to have a current hero. Compares squared 2D distances, which keeps the
        // same order as true distances without a square root, and ignores z.
        Vector2 playerPoint = GameManager.S.GetPlayerInfo(0).currHero.transform.position;
        float d1 = ((Vector2)x1.transform.position - playerPoint).sqrMagnitude;
        float d2 = ((Vector2)x2.transform.position - playerPoint).sqrMagnitude;
        return d1.CompareTo(d2);
    }

}
#endregion
