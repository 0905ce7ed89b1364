/*
 * Runs a springy mushroom that sinks while loaded and launches what it holds. Objects landing on
 * the top band of bounceCollider are tracked in onMushroomObject and start a step-by-step sink.
 * When a player leaves it from the top while rising fast, the player is launched with a force that
 * grows with how far the mushroom had sunk, and any objects still on it are launched too. When
 * nothing is left on it, the mushroom tweens back to originPosition and the sink state clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MushroomJump : MonoBehaviour
{
    protected MusicManager musicManager;

    public Collider2D bounceCollider;
    public LayerMask bounceLayer;
    /// <summary>
    /// Set in Start: sinkPeriod is the time per step and sinkDistance the drop per step; the
    /// defaults give 1 / 4 = 0.25 s and 0.25 units.
    /// </summary>
    protected float sinkPeriod;
    protected float sinkDistance;
    /// <summary>
    /// A float, so currentSinkLevel / totalSinkLevel divides as floats; 2 of 4 steps gives 0.5.
    /// </summary>
    protected float currentSinkLevel;

    protected Vector3 originPosition;

    protected bool isSinking;

    public float jumpMinForce = 20f;
    public float jumpMaxForce = 40f;
    public float sinkTime = 1f;
    public float totalSinkDistance = 1f;
    public int totalSinkLevel = 4;
    protected float treshold = 0.2f;

    public string sfx_load;
    public string sfx_jump;

    /// <summary>
    /// Objects currently counted as standing on the mushroom; an object is added only if it is not
    /// already in the list.
    /// </summary>
    protected List<GameObject> onMushroomObject = new List<GameObject>();

    private Coroutine _coroutine;

    private int _tweenID = -1;

    void Start()
    {
        musicManager = MusicManager.S;
        originPosition = transform.position;
        sinkPeriod = sinkTime / totalSinkLevel;
        sinkDistance = totalSinkDistance / totalSinkLevel;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject bounceObject = collision.gameObject;

        if ((1 << bounceObject.layer & bounceLayer) != 0)
        {
            Vector2 collisionPoint = collision.contacts[0].point;

            // Accepts contacts up to treshold beyond either side and within treshold of the top,
            // so only landings from above load the mushroom.
            if (bounceCollider.bounds.min.x - treshold < collisionPoint.x
                && collisionPoint.x < bounceCollider.bounds.max.x + treshold)
            {
                if (collisionPoint.y >= bounceCollider.bounds.max.y - treshold)
                {
                    if (!onMushroomObject.Contains(bounceObject))
                    {
                        onMushroomObject.Add(bounceObject);
                    }

                    // A sink already in progress is not restarted; later arrivals only join the
                    // list.
                    if (!isSinking)
                    {
                        musicManager.PlayShot(sfx_load, transform.position);
                        _coroutine = StartCoroutine(MushroomSink());
                    }
                }
            }
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        GameObject bounceObject = collision.gameObject;

        // Removed first so the counts below reflect only what is still on the mushroom.
        onMushroomObject.Remove(bounceObject);

        if (isSinking && (bounceObject.layer == LayerMask.NameToLayer("Player") ||
            bounceObject.layer == LayerMask.NameToLayer("PlayerIgnore")))
        {
            Vector2 collisionPoint = collision.contacts[0].point;

            // Only a player already moving up faster than 5 units per second counts as jumping
            // off; the bounds checks below have no treshold margin.
            if (bounceObject.GetComponent<Rigidbody2D>().velocity.y > 5f)
            {
                if (bounceCollider.bounds.min.x < collisionPoint.x
                   && collisionPoint.x < bounceCollider.bounds.max.x)
                {
                    if (collisionPoint.y >= bounceCollider.bounds.max.y)
                    {
                        Hero hero = bounceObject.GetComponent<Hero>();
                        // Force is lerped by sink progress; with the defaults 20 and 40 and 2 of 4
                        // steps sunk, the launch is 30.
                        hero.GetBounce(new Vector2(0f, Mathf.Lerp(jumpMinForce, jumpMaxForce, (currentSinkLevel / totalSinkLevel))));

                        if(onMushroomObject.Count == 0)
                        {
                            ResetMushroom();
                        }
                        else
                        {
                            MushroomBounce();
                        }
                    }
                }
            }
        }

        // Covers exits that launched no one, such as walking off the side.
        if (isSinking && onMushroomObject.Count == 0)
        {
            ResetMushroom();
        }
    }

    IEnumerator MushroomSink()
    {
        isSinking = true;

        // Each step tweens down sinkDistance from the current position over sinkPeriod and waits
        // for it; only the latest tween id is kept for cancelling.
        while (currentSinkLevel < totalSinkLevel)
        {
            currentSinkLevel++;
            LTDescr tween = LeanTween.move(gameObject, transform.position - new Vector3(0, sinkDistance, 0), sinkPeriod);
            _tweenID = tween.id;
            yield return new WaitForSeconds(sinkPeriod);
        }
    }

    void ResetMushroom()
    {
        // Stops further sinking and cancels the last tween before starting the return, so two
        // tweens do not pull the position against each other.
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        if (_tweenID > -1)
        {
            LeanTween.cancel(_tweenID);
        }

        LTDescr tween = LeanTween.move(gameObject, originPosition, 0.5f);
        _tweenID = tween.id;
        isSinking = false;
        currentSinkLevel = 0;
    }

    /// <summary>
    /// Launches every remaining tracked object with the same sink-scaled force, through Hero, Enemy
    /// or the Rigidbody2D depending on layer, then clears the list and resets.
    /// </summary>
    void MushroomBounce()
    {
        foreach (GameObject bounceObject in onMushroomObject)
        {
            if (bounceObject.layer == LayerMask.NameToLayer("Player") || bounceObject.layer == LayerMask.NameToLayer("PlayerIgnore"))
            {
                Hero hero = bounceObject.GetComponent<Hero>();
                hero.GetBounce(new Vector2(0f, Mathf.Lerp(jumpMinForce, jumpMaxForce, (currentSinkLevel / totalSinkLevel))));
            }
            else if (bounceObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                Enemy enemy = bounceObject.GetComponent<Enemy>();
                enemy.GetBounce(new Vector2(0f, Mathf.Lerp(jumpMinForce, jumpMaxForce, (currentSinkLevel / totalSinkLevel))));
            }
            else
            {
                Rigidbody2D rb = bounceObject.GetComponent<Rigidbody2D>();
                rb.velocity = new Vector2(0f, Mathf.Lerp(jumpMinForce, jumpMaxForce, (currentSinkLevel / totalSinkLevel)));
            }
        }

        musicManager.PlayShot(sfx_jump, transform.position);

        onMushroomObject.Clear();
        ResetMushroom();
        isSinking = false;
        currentSinkLevel = 0;
    }    
}
