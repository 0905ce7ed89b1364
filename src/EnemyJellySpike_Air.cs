/*
 * Fires rings of spikes from a floating jellyfish. Start records every active descendant of
 * spikePointAnchor, except the anchor itself, as a spike point. Every attackRate seconds a spike
 * is spawned and parented at each point. ChargeSpike fires their animators chargeTime − 0.5
 * seconds later and launches them as projectiles 0.5 seconds after that. Example: chargeTime 2
 * means Fire at 1.5 s and launch at 2 s after spawning. Volleys overlap when chargeTime exceeds
 * attackRate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyJellySpike_Air : Enemy
{
    // CME
    public Transform spikePointAnchor;
    public float attackRate;
    public float chargeTime;
    public float spikeSpeed;
    public GameObject spike;
    public List<Transform> spikePoints = new List<Transform>();
    public float spikeExistTime = 5.0f;

    // sfx
    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/jellyfish_air/attack";

    protected override void Start()
    {
        base.Start();

        // Inactive children are left out of this search, and the activeSelf check also drops
        // active objects under an inactive parent.
        Transform[] activeChildrenAnchorsTransform = spikePointAnchor.GetComponentsInChildren<Transform>();
        for(int i = 0 ; i < activeChildrenAnchorsTransform.Length ; ++i)
        {
            Transform child = activeChildrenAnchorsTransform[i];

            if (child.gameObject.activeSelf && child != spikePointAnchor)
            {
                spikePoints.Add(child);
            }
        }

        StartCoroutine(GrowSpike());
    }

    IEnumerator GrowSpike()
    {   
        while (true)
        {
            yield return new WaitForSeconds(attackRate);
            List<Transform> spikes = new List<Transform>();
            foreach (Transform child in spikePoints)
            {
                GameObject newSpike = Instantiate(spike);
                Transform spikeTr = newSpike.transform;

                //New spike should follow the anchor(spike rotation not handled actually)
                spikeTr.SetParent(child , false);
                spikeTr.localRotation = Quaternion.identity;
                spikeTr.position = child.position;

                spikes.Add(spikeTr);
            }

            StartCoroutine(ChargeSpike(spikes));
        }
    }

    IEnumerator ChargeSpike(List<Transform> spikes)
    {
        yield return new WaitForSeconds(chargeTime - 0.5f);

        // spikes[i] matches spikePoints[i] because both lists are filled in the same order.
        int speikesCount = spikePoints.Count;
        for (int i = 0 ; i < speikesCount ; ++i)
        {
            Transform child = spikes[i];

            // Unity reports a destroyed spike as null, so it is skipped.
            if(child == null)
            {
                continue;
            }
                            
            Animator animator = child.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Fire");
            }
        }
        MusicManager.S.PlayShot(sfxAttack, transform.position);

        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < speikesCount; ++i)
        {
            Transform child = spikes[i];
            if (child == null)
            {
                continue;
            }

            // The spike is detached so it flies free of the jellyfish.
            child.SetParent(null);

            Collider2D childCollider2D = child.GetComponent<Collider2D>();
			childCollider2D.enabled = true;

            Transform childAnchor = spikePoints[i];
            Projectile projectileScript = child.GetComponent<Projectile>();            
            // The launch angle is the anchor's local z rotation plus 90.
            projectileScript.SetBullet(Directions.RIGHT, childAnchor.localEulerAngles.z + 90, spikeSpeed , false);
            projectileScript.SetExistTime(spikeExistTime);
            child.GetComponent<Rigidbody2D>().isKinematic = false;   
        }
    }
}
