/*
 * A ground vehicle that runs a move sound loop while enabled. When its front view field sees a
 * target, it stops and spawns copies of a prefab at an anchor while targets remain, keeping at
 * most maxSpawnedEnemies alive at once. A small state enum coordinates spawning and death: the
 * destructible's death callback switches to Dying, a coroutine plays staggered explosions inside
 * the body bounds, and only after it sets Finished does Die run the base death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyMobileSpawner : EnemyGround
{
    protected const string kAnimParam_Spawning = "Spawning";

    public GameObject enemySpawnPrefab;
    public Transform enemySpawnAnchor;
    public GameObject foregroundSprite;
    public GameObject deathExplosionPrefab;

    public float delayBetweenSpawning = 1f;
    public float spawningDuration = 2f;
    public int maxSpawnedEnemies = 5;
    public int enemySpawnLayerOrder = 40;
    public int numDeathExplosions = 3;
    public float delayBetweenExplosions = 0.5f;

    [FMODUnity.EventRef]
    public string sfxMoveLoop = "event:/prop/drill_move_loop";

    protected FMOD.Studio.EventInstance _sfxMoveLoop;
    protected List<GameObject> _spawnedEnemies = new List<GameObject>();
    protected EnemyState _state = EnemyState.Walking;

    protected override void Start()
    {
        base.Start();
        // Destructible death is routed through OnDeath so the explosions play before the base Die.
        destructible.SetDeathCallback(OnDeath);
    }

    protected void OnEnable()
    {
        musicManager = MusicManager.S;
        // A new loop instance is created on every enable and released in OnDisable.
        _sfxMoveLoop = musicManager.GetEventInstance(sfxMoveLoop);
        musicManager.SetEventPosition(_sfxMoveLoop, transform.position);
        _sfxMoveLoop.start();
    }

    protected void OnDisable()
    {
        if (musicManager != null && _sfxMoveLoop != null)
        {
            musicManager.ReleaseEventInstance(_sfxMoveLoop);
            _sfxMoveLoop = null;
        }
    }

    protected override void Update()
    {
        base.Update();
        // This keeps the sound's position following the vehicle each frame.
        if (_sfxMoveLoop != null)
            musicManager.SetEventPosition(_sfxMoveLoop, transform.position);
    }

    public override void Die()
    {
        // Calls made before Finished are ignored, so only DeathCoroutine's final call reaches
        // base.Die.
        if (_state == EnemyState.Finished)
            base.Die();
    }

    protected void OnDeath()
    {
        // Leaving Spawning makes a running SpawningCoroutine exit at its next state check.
        _state = EnemyState.Dying;
        StartCoroutine(DeathCoroutine());
    }

    protected IEnumerator DeathCoroutine()
    {
        // The bounds are taken once, and each explosion lands at a random point in that box at its
        // max z. With 3 explosions 0.5 s apart, Die runs about 1.5 s after death.
        Vector3 minBounds = bodyCollider.bounds.min;
        Vector3 maxBounds = bodyCollider.bounds.max;

        for (int i = 0; i < numDeathExplosions; ++i)
        {
            Vector3 fxPos = new Vector3(Random.Range(minBounds.x, maxBounds.x), Random.Range(minBounds.y, maxBounds.y), maxBounds.z);
            GameObject fxGO = GameObject.Instantiate(deathExplosionPrefab, fxPos, Quaternion.identity);
            Destroy(fxGO, 1f);
            yield return new WaitForSeconds(delayBetweenExplosions);
        }

        _state = EnemyState.Finished;
        Die();
    }

    protected IEnumerator SpawningCoroutine()
    {
        _state = EnemyState.Spawning;
        if (anim != null)
            anim.SetBool(kAnimParam_Idle, true);
        StopMovement();

        // The loop runs while targets are visible and the state is still Spawning; it waits
        // between passes even when the cap is reached.
        while (_state == EnemyState.Spawning && frontViewField.targets.Count > 0)
        {
            if (_spawnedEnemies.Count < maxSpawnedEnemies)
            {
                if (anim != null)
                    anim.SetBool(kAnimParam_Spawning, true);

                foregroundSprite.SetActive(true);
                yield return new WaitForSeconds(spawningDuration);
                // The state is checked again after the wait because the vehicle may have started
                // dying during spawningDuration.
                if (_state != EnemyState.Spawning)
                    yield break;

                GameObject enemyGO = GameObject.Instantiate(enemySpawnPrefab, enemySpawnAnchor.position, Quaternion.identity);
                _spawnedEnemies.Add(enemyGO);
                Enemy enemy = enemyGO.GetComponent<Enemy>();
                enemy.SetDirection(direction);
                SpriteRenderer enemyRenderer = enemyGO.GetComponent<SpriteRenderer>();
                if (enemyRenderer != null)
                    enemyRenderer.sortingOrder = enemySpawnLayerOrder;

                if (anim != null)
                    anim.SetBool(kAnimParam_Spawning, false);
            }

            yield return new WaitForSeconds(delayBetweenSpawning);
            foregroundSprite.SetActive(false);
            // Destroyed spawned objects compare equal to null in Unity, so pruning frees slots.
            // For example, with a max of 5 and two destroyed, three remain and spawning resumes.
            _spawnedEnemies.RemoveAll(enemy => { return enemy == null; });
        }

        // A dying vehicle must not switch back to walking or resume movement.
        if (_state != EnemyState.Spawning)
            yield break;
        _state = EnemyState.Walking;
        if (anim != null)
            anim.SetBool(kAnimParam_Idle, false);
        ResumeMovement();
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        // A coroutine is already running while in the Spawning state, so seeing another target
        // does not start a second one; a dying vehicle does not start one either.
        if (_state == EnemyState.Walking)
            StartCoroutine(SpawningCoroutine());
    }

    protected enum EnemyState
    {
        Walking,
        Spawning,
        Dying,
        Finished
    }
}
