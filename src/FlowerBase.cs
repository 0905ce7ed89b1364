/*
 * Base for plant-like resource spawners: it registers with the ResourceManager for its lifetime,
 * derives per-stage growth time from its sprite count, and exposes StartSpawn to play a visible
 * spawn effect, run the FlowerGrow coroutine and reset an attached destructible. Subclasses
 * override FlowerGrow and IsSpawnNeeded, and use SetFxEnabled to attach or release a pooled
 * particle effect.
 */
using System.Collections;
using UnityEngine;

public class FlowerBase : MonoBehaviour
{
    public ResourceTypes resourceType = ResourceTypes.NONE;

    public UnityEngine.GameObject spawnParticle;

    public bool isSpawnAtStart = true;
    public bool willFadeOut;
    public float existTime = 15f;
    public float spawnTime;
    protected bool isDecrease = true;
    protected int plantLevel;
    protected float growTime;
    protected int maxLevel;
    public Sprite[] stateSprites;
    protected SpriteRenderer flowerSpriteRender;

    public string sfx_resourceCollect;

    public GameObject fxPrefab;
    public Transform fxAnchor;

    public DestructibleInteractiveWithResource destructible;

    /// <summary>
    /// Runs before Start on the same object, so subclasses can already use flowerSpriteRender and
    /// growTime in their Start.
    /// </summary>
    protected void Awake()
    {
        maxLevel = stateSprites.Length - 1;

        // Spreads spawnTime over the stages: 4 sprites and spawnTime 6 give maxLevel 3 and 2
        // seconds per stage.
        growTime = spawnTime / maxLevel;

        flowerSpriteRender = GetComponentInChildren<SpriteRenderer>();

        if (destructible == null)
        {
            destructible = GetComponent<DestructibleInteractiveWithResource>();
        }
    }

    protected virtual void Start()
    {
        ResourceManager resourceMgr = Singleton<ResourceManager>.Instance;
        if (resourceMgr != null)
        {
            resourceMgr.RegisterResourceSpawner(this);
        }
    }

    protected virtual void OnDestroy()
    {
        ResourceManager resourceMgr = Singleton<ResourceManager>.Instance;
        if (resourceMgr != null)
        {
            resourceMgr.UnregisterResourceSpawner(this);
        }
    }

    protected virtual IEnumerator FlowerGrow()
    {
        yield return new WaitForSeconds(growTime);
        plantLevel++;
    }

    /// <summary>
    /// Default answer is that no spawn is needed; subclasses decide from the active spawner count.
    /// </summary>
    public virtual bool IsSpawnNeeded(int numActiveSpawners)
    {
        return false;
    }

    public void StartSpawn()
    {
        PlaySpawnEffect(2f);
        // Each call starts a new FlowerGrow coroutine without stopping one already running.
        StartCoroutine(FlowerGrow());

        if (destructible != null)
        {
            destructible.ResetPoolObject();
        }
    }

    private bool _isTdResource;

    public bool isTdResource
    {
        get { return _isTdResource; }
    }

    public void SetIsTdResource(bool isTdResource)
    {
        _isTdResource = isTdResource;
    }

    protected virtual void PlaySpawnEffect(float time)
    {
        CameraManager cameraMgr = CameraManager.S;
        Vector3 position = transform.position;
        // The effect is skipped when the position is outside both cameras.
        if (!cameraMgr.cameraMain.IsPointVisible(position) && !cameraMgr.cameraDiagonal.IsPointVisible(position))
        {
            return;
        }

        PoolManager.S.TryPlayPooledEffect(spawnParticle, position);
    }

    private ParticleSystem _flowerParticles;

    protected void SetFxEnabled(bool fxEnabled)
    {
        if (fxPrefab == null)
        {
            return;
        }

        PoolManager poolMgr = PoolManager.S;
        // The null checks make repeated enable or disable calls do nothing.
        if (fxEnabled && _flowerParticles == null)
        {
            GameObject newFx = poolMgr.GetObject(fxPrefab, Vector3.zero);
            // Parented beside fxAnchor at its local position, so the effect follows the flower.
            newFx.transform.SetParent(fxAnchor.parent, false);
            newFx.transform.localPosition = fxAnchor.localPosition;
            _flowerParticles = newFx.GetComponent<ParticleSystem>();
            ParticleSystem.EmissionModule module = _flowerParticles.emission;
            module.enabled = true;
        }
        else if (!fxEnabled && _flowerParticles != null)
        {
            ParticleSystem.EmissionModule module = _flowerParticles.emission;
            module.enabled = false;
            // Emission stops first and the object returns to the pool only after the longest
            // particle lifetime, letting live particles finish.
            poolMgr.ReturnToPoolAfterDelay(fxPrefab, _flowerParticles.gameObject,
                poolMgr.GetMaxLifetime(_flowerParticles));
            _flowerParticles = null;
        }
    }
}
