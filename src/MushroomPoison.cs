/*
 * Runs a poison mushroom. A collision from a bounceLayer object on the top band of bounceCollider
 * plays a sound and enables the poison trigger for poisonPeriod seconds. It also spawns a poison
 * particle two units below the mushroom and shakes the sprite.
 */
using UnityEngine;
using System.Collections;

public class MushroomPoison : MonoBehaviour
{
    protected MusicManager musicManager;

    public Collider2D bounceCollider;
    public LayerMask bounceLayer;

    public Transform mushroomSprite;

    public GameObject poisonParticle;
    public Collider2D poisonTrigger;
    public float poisonPeriod = 0.5f;

    public float shakePeriod = 0.1f;

    public string sfx_jump;

    protected float treshold = 0.2f;

    void Start()
    {
        musicManager = MusicManager.S;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject bounceObject = collision.gameObject;

        if ((1 << bounceObject.layer & bounceLayer) != 0)
        {
            Vector2 collisionPoint = collision.contacts[0].point;

            // The horizontal span is widened by treshold on both sides and the top band is
            // treshold deep, so contacts on the sides or underneath are ignored.
            if (bounceCollider.bounds.min.x - treshold < collisionPoint.x
                && collisionPoint.x < bounceCollider.bounds.max.x + treshold)
            {
                if (collisionPoint.y >= bounceCollider.bounds.max.y - treshold)
                {
                    GeneratePoison();
                    StartCoroutine(MushroomShake());
                }
            }
        }
    }

    void GeneratePoison()
    {
        musicManager.PlayShot(sfx_jump, transform.position);

        poisonTrigger.enabled = true;
        Instantiate(poisonParticle, transform.position - new Vector3(0f, 2f, 0f), Quaternion.identity);
        // Each hit schedules its own disable, so with repeated hits the first scheduled call turns
        // the trigger off poisonPeriod after the first hit.
        Invoke("DisablePoison", poisonPeriod);
    }

    void DisablePoison()
    {
        poisonTrigger.enabled = false;
    }

    IEnumerator MushroomShake()
    {
        float shakeCounter = 0f;

        while (shakeCounter < shakePeriod)
        {
            // A new random offset within 0.2 units each frame; set back to local zero once
            // shakePeriod has passed.
            mushroomSprite.localPosition = Random.insideUnitCircle * 0.2f;

            shakeCounter += Time.deltaTime;
            yield return null;
        }

        mushroomSprite.localPosition = Vector3.zero;
    }
}
