/*
 * Runs a bouncy mushroom. A collision from any layer in bounceLayer is sorted by which side of
 * bounceCollider it touched, and the object is pushed away from that side. Heroes and enemies
 * receive the push through GetBounce, while other objects have their Rigidbody2D velocity
 * overwritten. Each bounce plays a sound and restarts a short random shake of the mushroom
 * transform.
 */
using UnityEngine;
using System.Collections;

public class MushroomBounce : MonoBehaviour 
{
    protected MusicManager musicManager;
    
    public Transform mushroom;
    public Collider2D bounceCollider;
    public LayerMask bounceLayer;
    protected Directions bounceDirection;

    public Vector2 bounceForce = new Vector2(10f, 20f);
    public float shakePeriod = 0.1f;

    public string sfx_jump;
    /// <summary>
    /// Width of the band inside each collider edge that counts as a side hit.
    /// </summary>
    protected float treshold = 0.2f;

    void Start()
    {
        musicManager = MusicManager.S;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject bounceObject = collision.gameObject;

        // Tests the object's layer bit against the mask; << binds tighter than &, so this is (1 <<
        // layer) & mask.
        if ((1 << bounceObject.layer & bounceLayer) != 0)
        {
            CheckBounceDirection(collision);
            Bounce(bounceObject);
        }
    }

    IEnumerator MushroomShake()
    {
        float shakeCounter = 0f;

        while (shakeCounter < shakePeriod)
        {
            // A new random offset within 0.2 units every frame makes the shake; after shakePeriod
            // the position goes back to local zero.
            mushroom.localPosition = Random.insideUnitCircle * 0.2f;

            shakeCounter += Time.deltaTime;
            yield return null;
        }
        mushroom.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Uses only the first contact point and checks in a fixed order: left band, right band, bottom
    /// band, otherwise top. With bounds min.x 0, a contact at x 0.15 lies within 0.2 and counts as
    /// LEFT even if it is also near the bottom, because the side tests come first.
    /// </summary>
    void CheckBounceDirection(Collision2D collision)
    {
        if (collision.contacts[0].point.x <= bounceCollider.bounds.min.x + treshold)
        {
            bounceDirection = Directions.LEFT;
        }
        else if (collision.contacts[0].point.x >= bounceCollider.bounds.max.x - treshold)
        {
            bounceDirection = Directions.RIGHT;
        }
        else if (collision.contacts[0].point.y <= bounceCollider.bounds.min.y + treshold)
        {
            bounceDirection = Directions.DOWN;
        }
        else
        {
            bounceDirection = Directions.UP;
        }
    }

    void Bounce(GameObject bounceObject)
    {
        if (bounceObject.layer == LayerMask.NameToLayer("Player") || bounceObject.layer == LayerMask.NameToLayer("PlayerIgnore"))
        {
            Hero h = bounceObject.GetComponent<Hero>();
            if (h == null) { return; }

            if (bounceDirection == Directions.LEFT)
            {
                h.GetBounce(new Vector2(-bounceForce.x, 0f));
            }
            else if (bounceDirection == Directions.RIGHT)
            {
                h.GetBounce(new Vector2(bounceForce.x, 0f));
            }
            else if (bounceDirection == Directions.UP)
            {
                h.GetBounce(new Vector2(0f, bounceForce.y));
            }
            else if (bounceDirection == Directions.DOWN)
            {
                h.GetBounce(new Vector2(0f, -bounceForce.y));
            }
        }
        else if (bounceObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            Enemy e = bounceObject.GetComponent<Enemy>();
            // Enemies bounce only when they have the component and canGetBounce is set.
            if (e == null || !e.canGetBounce) { return; }

            if (bounceDirection == Directions.LEFT)
            {
                e.GetBounce(new Vector2(-bounceForce.x, 0f));
            }
            else if (bounceDirection == Directions.RIGHT)
            {
                e.GetBounce(new Vector2(bounceForce.x, 0f));
            }
            else if (bounceDirection == Directions.UP)
            {
                e.GetBounce(new Vector2(0f, bounceForce.y));
            }
            else if (bounceDirection == Directions.DOWN)
            {
                e.GetBounce(new Vector2(0f, -bounceForce.y));
            }
        }
        else
        {
            // For other objects the velocity is replaced rather than added to, along the bounce
            // axis only; e.g. UP with the default force gives (0, 20).
            Rigidbody2D rb = bounceObject.GetComponent<Rigidbody2D>();
            if (rb == null) { return; }

            if (bounceDirection == Directions.LEFT)
            {
                rb.velocity = new Vector2(-bounceForce.x, 0f);
            }
            else if (bounceDirection == Directions.RIGHT)
            {
                rb.velocity = new Vector2(bounceForce.x, 0f);
            }
            else if (bounceDirection == Directions.UP)
            {
                rb.velocity = new Vector2(0f, bounceForce.y);
            }
            else if (bounceDirection == Directions.DOWN)
            {
                rb.velocity = new Vector2(0f, -bounceForce.y);
            }
        }

        musicManager.PlayShot(sfx_jump, transform.position);

        // Stops a shake still running from an earlier bounce so that only one coroutine moves the
        // mushroom.
        StopAllCoroutines();
        StartCoroutine(MushroomShake());
    }
}
