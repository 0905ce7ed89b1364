/*
 * Runs two boss attacks as coroutines. The first is a volley of arcing projectiles that all land
 * on one point, moved away from nearby bases if needed, and then spawns one enemy there facing the
 * target. The second lobs projectiles at wall anchors in turn and stacks wall pieces on each.
 * Volley projectiles are pooled in _glubProjectiles and reused by shot index across attacks. Both
 * attacks switch the boss's damageable flag off through bossControl while firing; the volley
 * switches it back on just before the last shot is awaited. Wall projectiles and pieces are
 * parented under their anchor, and the anchor's child count is what marks it as occupied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AegisBossGlubControl : MonoBehaviour
{
    [System.Serializable]
    public struct GlubGlubSpawnParams
    {
        public GameObject[] glubPrefabs;
        public float projectileSpeed;
    }

    public Transform projectileSpawnPoint;
    public GameObject glubMissile;
    public GlubGlubSpawnParams spawnGlubGlub1Params;
    public GlubGlubSpawnParams spawnGlubGlub2Params;
    public float fireDelayTime = 1.0f;
    public int shootMissileNumber = 5;
    public float maxBending = 10f;
    public float minBending = -10f;
    public float minDistanceFromBase = 5f;

    [Space(20)]
    public GameObject wallProjectilePrefab;
    public GameObject wallPrefab;
    public float wallProjectileSpeed;
    public int numProjectilesPerAttack = 1;
    public Transform[] wallTargetLocations;
    public int wallSize = 3;
    public int maxWallsInScene = 3;
    public float wallSpacing = 1f;
    public float wallSpawnDelay = 0.5f;

    /// <summary>
    /// Pool of volley projectiles indexed by shot number. It grows on demand and is never shrunk,
    /// so it holds as many objects as the largest volley fired so far.
    /// </summary>
    private List<GameObject> _glubProjectiles = new List<GameObject>();
    /// <summary>
    /// Index of the last wall anchor used. It is advanced before use, so the first attack starts at
    /// anchor 1, or at 0 when there is only one anchor.
    /// </summary>
    private int _wallTargetIndex;

    public AegisBossController bossControl;

    /// <summary>
    /// Returns the pooled projectile for shot i, creating one when i is past the pool's end.
    /// ShootGlub asks for 0, 1, 2… in order, so i never skips past Count and the Add keeps index
    /// and list position aligned. The object is moved to the spawn point and reactivated on every
    /// call.
    /// </summary>
    GameObject GetGlubProjectile(int i)
    {
        GameObject glub;

        if (i < _glubProjectiles.Count)
        {
            glub = _glubProjectiles[i];
        }
        else
        {
            glub = Instantiate(glubMissile);
            _glubProjectiles.Add(glub);
        }

        glub.transform.position = projectileSpawnPoint.position;

        glub.SetActive(true);

        return glub;
    }

    public IEnumerator SpawnGlubGlub1(Transform target)
    {
        yield return ShootGlub(target, spawnGlubGlub1Params);
    }

    public IEnumerator SpawnGlubGlub2(Transform target)
    {
        yield return ShootGlub(target, spawnGlubGlub2Params);
    }

    /// <summary>
    /// For each base closer than minDistanceFromBase, moves the point onto that radius: it keeps
    /// the height offset vec.y and pushes the point sideways. Example: minDistanceFromBase 5 and a
    /// target 1 right and 3 above a base give distance about 3.16, Acos(3/5) ≈ 53.1°, and sin of
    /// that times 5 = 4, so the new point is 4 right and 3 above. The move is dropped if a 0.2-wide
    /// square there overlaps ground. Later bases are checked against the already adjusted point.
    /// </summary>
    Vector3 GetTargetPosition(Transform target)
    {
        var result = target.position;
        // check if target too close to bases; narrative wants AI to keep player away from bases
        var bases = EnemyLevelManager.S.enemyLevel.tdBases;
        foreach (var b in bases)
        {
            var vec = (result - b.transform.position);
            var distance = vec.magnitude;
            if (distance < minDistanceFromBase)
            {
                // Because |vec.y| ≤ distance < minDistanceFromBase, the ratio stays below 1 and
                // Acos is defined.
                var vertAngle = Mathf.Acos(Mathf.Abs(vec.y) / minDistanceFromBase);
                var horzDistance = Mathf.Sin(vertAngle) * minDistanceFromBase;
                var fixedPos = b.transform.position;
                // Mathf.Sign returns 1 for 0, so a target directly above or below a base is pushed
                // to the right.
                fixedPos.x += horzDistance * Mathf.Sign(vec.x);
                fixedPos.y += vec.y;
                var lowerLeft = (Vector2)fixedPos - Vector2.one * 0.1f;
                var upperRight = (Vector2)fixedPos + Vector2.one * 0.1f;

                Collider2D[] results;
                int numResults;
                Singleton<DamageManager>.Instance.GetOverlapAreaResults(lowerLeft, upperRight, Layers.GroundMask, out results, out numResults);
                if (numResults > 0)
                {
                    // don't move
                    Debug.LogWarning("Initial target " + target.position + " too close to base (" + distance + "); tried to move to " + fixedPos + " but it would collide with wall");
                }
                else
                {
                    result = fixedPos;
                    Debug.LogWarning("Initial target " + target.position + " too close to base (" + distance + "); moved to " + result);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Fires shootMissileNumber projectiles, fireDelayTime apart, each landing with a larger scale:
    /// 1.0, 1.5, 2.0, and so on. Earlier shots run as independent coroutines, but the last one is
    /// awaited, so the routine continues only when the final shot lands. It then hides the pool and
    /// spawns an enemy at the landing point.
    /// </summary>
    IEnumerator ShootGlub(Transform target, GlubGlubSpawnParams spawnParams)
    {
        bossControl.SetIsDamageable(false);
        // The landing point is computed once, so the target moving afterwards does not steer the
        // volley.
        var initialTargetPos = GetTargetPosition(target);

        for (var i = 0; i < shootMissileNumber; ++i)
        {
            var currentProjectile = GetGlubProjectile(i);

            var targetScale = 1.0f + 0.5f * i;
            // With a single shot, that shot is also the last, so the boss becomes damageable right
            // away.
            if (i == shootMissileNumber - 1)
            {
                bossControl.SetIsDamageable(true);
                yield return FireGlubProjectile(currentProjectile.transform, initialTargetPos, spawnParams.projectileSpeed, targetScale);
            }
            else
            {
                StartCoroutine(FireGlubProjectile(currentProjectile.transform, initialTargetPos, spawnParams.projectileSpeed, targetScale));

                yield return new WaitForSeconds(fireDelayTime);
            }
        }

        // Hides every pooled projectile, including any left over from a larger earlier volley.
        foreach (var glub in _glubProjectiles)
            glub.SetActive(false);

        GenerateGlubGlub(initialTargetPos, target, spawnParams.glubPrefabs);
    }

    /// <summary>
    /// Moves the projectile along the straight line to targetPos with a sine-shaped bulge
    /// perpendicular to that line. The trip takes journeyLength / speed seconds, and the final
    /// scale is applied on arrival. Example: 10 units at speed 5 take 2 s; at 1 s fracJourney is
    /// 0.5 and the sideways offset is the full bendingY.
    /// </summary>
    IEnumerator FireGlubProjectile(Transform projectileTransform, Vector3 targetPos, float speed, float targetScale)
    {
        projectileTransform.localScale = Vector3.one;

        Vector3 startPoint = projectileTransform.position;


        Vector2 direction = targetPos - startPoint;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // Rotating world up by the travel angle gives the unit vector perpendicular to the travel
        // direction, along which the bulge is applied.
        Vector3 upVec = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;

        float journeyLength = direction.magnitude;
        float startTime = Time.time;

        float fracJourney = 0;
        float timeToTravel = journeyLength / speed;

        float bendingY = Random.Range(minBending, maxBending);
        // Caps only the positive bulge, at half the distance; negative values pass through this
        // Min unchanged.
        bendingY = Mathf.Min(bendingY, journeyLength * 0.5f);


        while (fracJourney < 1.0f)
        {
            // fracJourney can pass 1 on the last frame. Vector3.Lerp clamps it, and the clamped
            // sine is 0 at 1, so the projectile ends exactly on the target.
            fracJourney = (Time.time - startTime) / timeToTravel;
            Vector3 currentPos = Vector3.Lerp(startPoint, targetPos, fracJourney);

            currentPos += upVec * bendingY * Mathf.Sin(Mathf.Clamp01(fracJourney) * Mathf.PI);
            projectileTransform.position = currentPos;
            yield return null;
        }

        projectileTransform.localScale = Vector3.one * targetScale;
    }

    /// <summary>
    /// With several prefabs, picks one uniformly; the integer Random.Range excludes its upper
    /// bound. The enemy faces left if it spawns right of the target, otherwise right. The prefab
    /// must carry an Enemy component.
    /// </summary>
    void GenerateGlubGlub(Vector3 spawnPos, Transform target, GameObject[] prefabs)
    {
        GameObject glubPrefab;
        if (prefabs.Length> 1)
        {
            // choose random glub #0 or 1
            var r = Random.Range(0, prefabs.Length);
            glubPrefab = prefabs[r];
        }
        else
        {
            glubPrefab = prefabs[0];
        }
        Debug.Log(Time.time + " GenerateGlubGlub " + glubPrefab);
        var instance = Instantiate(glubPrefab, spawnPos, Quaternion.identity);
        Enemy enemy = instance.GetComponent<Enemy>();

        Directions direction = spawnPos.x > target.position.x ? Directions.LEFT : Directions.RIGHT;

        enemy.SetDirection(direction);
    }

    #region WALL
    /// <summary>
    /// Counts anchors that have any child and skips the attack only when more than maxWallsInScene
    /// are occupied, so it still fires at exactly that count. Each of the numProjectilesPerAttack
    /// steps advances to the next anchor, wrapping around, and fires only if that anchor is empty.
    /// An occupied anchor uses up its step without any delay. The projectile is parented to its
    /// anchor at once, so a later step that wraps back to it sees it as occupied.
    /// </summary>
    public IEnumerator ShootGlubGlubWall(Transform ignore)
    {
        // Only shoot walls if there are at most maxWallsInScene existing walls.
        var currWallCount = 0;
        foreach (var t in wallTargetLocations)
        {
            if (t.childCount > 0)
            {
                ++currWallCount;
            }
        }
        Debug.Log(Time.time + " currWallCount " + currWallCount + ", max " + maxWallsInScene);
        if (currWallCount > maxWallsInScene)
        {
            yield break;
        }

        bossControl.SetIsDamageable(false);

        for (var i = 0; i < numProjectilesPerAttack; ++i)
        {
            // Example: with 4 anchors and index 3, the next anchor is (3 + 1) % 4 = 0.
            _wallTargetIndex = (_wallTargetIndex + 1) % wallTargetLocations.Length;
            var targetTransform = wallTargetLocations[_wallTargetIndex];
            if (targetTransform.childCount > 0)
            {
                Debug.Log("skip target location, " + targetTransform + ", childCount" + targetTransform.childCount);
            }
            else
            {
                var wallProjectile = Instantiate(wallProjectilePrefab, projectileSpawnPoint.position, Quaternion.identity);
                wallProjectile.transform.SetParent(targetTransform, true);
                StartCoroutine(FireGlubWallProjectile(wallProjectile.transform, targetTransform.position));
                yield return new WaitForSeconds(fireDelayTime);
            }
        }

        bossControl.SetIsDamageable(true);
    }

    /// <summary>
    /// Flies the same bulging arc as the volley, but without the cap on bending, with the collider
    /// off during the flight. It then stacks wallSize pieces upward from the target, one every
    /// wallSpawnDelay seconds, with the i-th centred (i + 0.5) * wallSpacing above it. Example:
    /// spacing 1 and size 3 give heights 0.5, 1.5 and 2.5. Pieces join the projectile's parent
    /// anchor.
    /// </summary>
    IEnumerator FireGlubWallProjectile(Transform projectileTransform, Vector3 targetPos)
    {
        // Turn off collider so that hero doesn't get hit during movement to target location.
        var collider = projectileTransform.GetComponent<Collider2D>();
        collider.enabled = false;

        Vector3 startPos = projectileTransform.position;


        Vector2 direction = targetPos - startPos;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        Vector3 upVec = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;

        float distance = direction.magnitude;
        float startTime = Time.time;

        float timeToTravel = distance / wallProjectileSpeed;

        float bendingY = Random.Range(minBending, maxBending);

        // Go to destination
        var timeFrac = 0.0f;
        while (timeFrac < 1.0f)
        {
            timeFrac = (Time.time - startTime) / timeToTravel;
            Vector3 currentPos = Vector3.Lerp(startPos, targetPos, timeFrac);

            currentPos += upVec * bendingY * Mathf.Sin(Mathf.Clamp01(timeFrac) * Mathf.PI);
            projectileTransform.position = currentPos;
            yield return null;
        }


        // Turn collider back on and spawn the actual wall at the same location.
        collider.enabled = true;

        for (var i = 0; i < wallSize; ++i)
        {
            var wallGO = Instantiate(wallPrefab, targetPos + (Vector3.up * wallSpacing * (i + 0.5f)), Quaternion.identity);
            wallGO.transform.SetParent(projectileTransform.parent, true);
            yield return new WaitForSeconds(wallSpawnDelay);
        }
    }
    #endregion
}
