/*
 * Combines a hopping enemy with the spike volleys of the floating jellyfish. Spike points are the
 * active descendants of spikePointAnchor. Each spike is found later as the first child of its
 * point, not kept in a list. Flip only reverses direction, with a fixed 0.5 s cooldown; it leaves
 * the scale, ground tangent and ground check as they are. Vertical speed is sent to the animator
 * every movement update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyJellySpike_Ground : EnemyHopping
{
    // CME
    public Transform spikePointAnchor;
    public float attackRate;
    public float chargeTime;
    public float spikeSpeed;
    public GameObject spike;
    protected List<Transform> spikePoints;
    public float spikeExistTime = 5.0f ;

    protected override void Start()
    {
        base.Start();

        spikePoints = new List<Transform>();
        Transform[] activeChildrenAnchorsTransform = spikePointAnchor.GetComponentsInChildren<Transform>();
        for (int i = 0; i < activeChildrenAnchorsTransform.Length; ++i)
        {
            Transform child = activeChildrenAnchorsTransform[i];

            if (child.gameObject.activeSelf && child != spikePointAnchor)
            {
                spikePoints.Add(child);
            }
        }

        StartCoroutine(GrowSpike());
    }

    protected override void Flip()
    {
        // Unlike EnemyGround.Flip, the sprite is not mirrored and the foot probes are not updated.
        if (!justChangedDirection)
        {
            direction = DirectionUtil.Flip(direction);
            justChangedDirection = true;
            Invoke("ResetVars", 0.5f);
        }
    }

    IEnumerator GrowSpike()
    {   
        while (true)
        {
            yield return new WaitForSeconds(attackRate);
            foreach (Transform child in spikePoints)
            {
                // The spike spawns at its point and is parented there, so it moves with the body
                // until launch.
                GameObject newSpike = Instantiate(spike, child.transform.position, Quaternion.identity) as GameObject;
                newSpike.transform.parent = child;
                newSpike.transform.localRotation = Quaternion.identity;
            }

            StartCoroutine(ChargeSpike());
        }
    }

    IEnumerator ChargeSpike()
    {
        yield return new WaitForSeconds(chargeTime - 0.5f);

        foreach (Transform child in spikePoints)
        {
            // A point with no child has no spike to fire and is skipped.
            if (child.childCount == 0)
            {
                continue;
            }

            Transform grandChild = child.GetChild(0);
            Animator animator = grandChild.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Fire");
            }
        }

        yield return new WaitForSeconds(0.5f);

        foreach (Transform child in spikePoints)
        {
            if (child.childCount == 0)
            {
                continue;
            }

            Transform grandChild = child.GetChild(0);
            // The spike is detached before launch so it stops following the hopping body.
            grandChild.parent = null;
            Collider2D childCollider2D = grandChild.GetComponent<Collider2D>();
			childCollider2D.enabled = true;
            Projectile projectileScript = grandChild.GetComponent<Projectile>();
            // The launch angle is the point's local z rotation plus 90.
            projectileScript.SetBullet(Directions.RIGHT, child.localEulerAngles.z + 90, spikeSpeed , false);
            projectileScript.SetExistTime(spikeExistTime);
            grandChild.GetComponent<Rigidbody2D>().isKinematic = false;
        }
    }


    protected override void UpdateEnemyMovement()
    {
        base.UpdateEnemyMovement();
        // Feeds the current vertical speed to the animator's vSpeed parameter.
        anim.SetFloat("vSpeed", rigidBody2D.velocity.y);
    }
}
