/*
 * Moves a boss pivot horizontally from a start x to an end x over a set time. It throws
 * projectiles at heroes in turn on a repeating timer, and grows and gains health when
 * EatHoverCraft is called. Initial sets the travel time, and StartTD starts both the movement and
 * the throw timer, so Initial must be called first. GetKnockBack tweens the pivot backward and
 * pauses the movement; ResetVar then restarts the move from the new position over the time left
 * and shortens the throw interval. When a hero is destroyed, the camera is stopped, the manager's
 * end-game flag is set and the hero is reported fainted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlubBossController : MonoBehaviour
{
    protected HeroManager heroManager;
    protected List<Hero> heroList = new List<Hero>();
    protected int targetNumber = 0;
    protected Transform bossPivot;
    protected DestructibleEnemy destructibleBody;

    public Transform startTransform;
    public Transform endTransform;
    private Vector3 startPosition;
    private Vector3 endPosition;
    private float frac;
    private float totalTime;
    private float startTime;

    public GameObject glubglub;
    public Transform attackAnchor;
    public float attackFrequency;

    public float maxScale = 2;
    public float maxDigestHovercraft = 20;
    public float scaleTime = 0.5f;
    public int increasedHealth = 50;
    public float increasedAttackFrequency;

    public float hitTargetTime;
    protected Vector3 targetVector;

    public float knockbackDistance = 0;
    public float knockbackTime = 0;
    protected bool isMovementOverride = false;

    void Start()
    {
        heroManager = HeroManager.S;
        heroList = heroManager.heroes;
        
        bossPivot = transform.parent;

        // Only x comes from the two transforms; both endpoints take the pivot's current height and
        // z 1.
        startPosition = new Vector3(startTransform.position.x, bossPivot.position.y, 1f);
        endPosition = new Vector3(endTransform.position.x, bossPivot.position.y, 1f);

        destructibleBody = gameObject.GetComponent<DestructibleEnemy>();

        StartCoroutine(DoInit());
    }

    private IEnumerator DoInit()
    {
        // Waits until heroes exist before subscribing; a hero added after this loop finishes is
        // not subscribed.
        while (heroList.Count == 0)
        {
            yield return null;
        }

        // add listener for player death
        foreach (var hero in heroManager.heroes)
        {
            hero.destroyedEvent += OnHeroDestroyed;
        }
    }

    IEnumerator StartMoving()
    {
        // frac is measured from startTime, so StartTD sets startTime before starting this
        // coroutine.
        frac = (Time.time - startTime) / totalTime;

        while (frac < 1.0f)
        {
            yield return null;

            // While a knockback tween runs, the lerp is paused so it does not overwrite the tween.
            // ResetVar then rebases the start position and time, so the lerp resumes from where
            // the pivot was pushed.
            if (isMovementOverride)
                continue;

            bossPivot.position = Vector3.Lerp(startPosition, endPosition, frac);

            frac = (Time.time - startTime) / totalTime;
        }
    }

    public void Initial(float time)
    {
        totalTime = time;
    }

    public void StartTD()
    {
        startTime = Time.time;

        StartCoroutine(StartMoving());

        // Invoke by method name; ThrowAttack reschedules itself and reads attackFrequency each
        // time, so shortening it later speeds up the following throws.
        Invoke("ThrowAttack", attackFrequency);
    }

    void ThrowAttack()
    {
        var initialVelocity = Vector2.zero;

        targetVector = GetTarget();

        initialVelocity = calculateBestThrowSpeed(attackAnchor.position, targetVector, hitTargetTime);

        GameObject newGlub = Instantiate(glubglub, attackAnchor.position, Quaternion.identity) as GameObject;

        Rigidbody2D newRb = newGlub.GetComponent<Rigidbody2D>();

        newRb.isKinematic = false;

        newRb.velocity = initialVelocity;

        Invoke("ThrowAttack", attackFrequency);
    }

    public void SingleThrowAttack()
    {
        var initialVelocity = Vector2.zero;

        targetVector = GetTarget();

        initialVelocity = calculateBestThrowSpeed(attackAnchor.position, targetVector, hitTargetTime);

        GameObject newGlub = Instantiate(glubglub, attackAnchor.position, Quaternion.identity) as GameObject;

        Rigidbody2D newRb = newGlub.GetComponent<Rigidbody2D>();

        newRb.isKinematic = false;

        newRb.velocity = initialVelocity;
    }

    public void EatHoverCraft()
    {
        float scaleRatio = maxScale / maxDigestHovercraft;
        Vector3 targetScale = new Vector3(bossPivot.localScale.x + scaleRatio, bossPivot.localScale.y + scaleRatio, 1);

        LeanTween.scale(bossPivot.gameObject, targetScale, scaleTime);
        destructibleBody.IncreaseHealth(increasedHealth);
    }


    /// <summary>
    /// Picks targets in turn; the index is incremented first, so the first target is hero 1, or
    /// hero 0 when there is only one hero.
    /// </summary>
    public Vector3 GetTarget()
    {
        targetNumber++;

        if (targetNumber >= heroList.Count)
            targetNumber = 0;

        return heroList[targetNumber].transform.position;
    }

    /// <summary>
    /// Returns a launch velocity of Vx = dx / t and Vy = dy / t + g·t/4, where g is the magnitude
    /// of Physics2D gravity. Example: dx 10, dy 0, t 2, g 9.81 give (5, about 4.9).
    /// </summary>
    private Vector2 calculateBestThrowSpeed(Vector3 origin, Vector3 target, float timeToTarget)
    {
        // calculate vectors
        Vector3 toTarget = target - origin;
        float targetY = toTarget.y;

        float targetX = toTarget.x;

        float time = timeToTarget;

        // calculate x and y
        float Vy = (targetY / time) + (0.5f * Physics2D.gravity.magnitude * 0.5f * time);

        float Vx = targetX / time;

        Vector2 result = new Vector2(Vx, Vy);

        return result;
    }

    public void GetKnockBack()
    {
        isMovementOverride = true;

        // Tweens the pivot knockbackDistance toward negative x over knockbackTime; ResetVar runs
        // when the tween's time is up.
        LeanTween.move(bossPivot.gameObject, bossPivot.position - new Vector3(knockbackDistance, 0, 0), knockbackTime);

        Invoke("ResetVar", knockbackTime);
    }

    private void ResetVar()
    {
        isMovementOverride = false;

        startPosition = bossPivot.position;

        // Subtracts the time already spent, so the rest of the move takes the time left. Example:
        // with a 60 s total and a reset 20 s after startTime, the remaining path from the
        // pushed-back position takes 40 s.
        totalTime -= Time.time - startTime;

        startTime = Time.time;

        frac = 0;

        // Each knockback shortens the throw interval by increasedAttackFrequency.
        attackFrequency -= increasedAttackFrequency;
    }

    private void OnHeroDestroyed(Hero hero)
    {
        CameraManager.S.SetCameraStop(true);
        heroManager.endgameifOneHeroDie = true;
        heroManager.HeroFaint(hero);
    }
}
