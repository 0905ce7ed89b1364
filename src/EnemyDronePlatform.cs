/*
 * Carried platform that, after its drone jumps, flies toward an anchor and settles there as a
 * kinematic standing platform, or breaks away if destroyed first. SetAnchor starts a per-frame
 * check; ArriveAnchor releases the drone's hold through DisArm and reparents to the anchor, while
 * CheckDie releases the hold, stops the check and destroys the root. OnDestroy tells the drop
 * trigger whenever one was set.
 */
using UnityEngine;
using System.Collections;

public class EnemyDronePlatform : DestructibleEnemy
{
    public DestructibleInteractive interactiveScript;
    private DroneCarrierDropTrigger dropTrigger;
    private bool isArriveAnchor = false;
    private Transform platformAnchor;

    protected override void Start()
    {
        base.Start();
        // The carrier is the parent, so both DisArm calls reach it through currentEnemy even after
        // reparenting.
        this.currentEnemy = transform.parent.GetComponent<Enemy>();
    }

    public void SetAnchor(DroneCarrierDropTrigger dropPoint, Transform anchor)
    {
        dropTrigger = dropPoint;
        platformAnchor = anchor;
        // Started by name so CheckDie can stop it with StopCoroutine(string).
        StartCoroutine("StartCheckAnchor");
    }

    private IEnumerator StartCheckAnchor()
    {
        while (!isArriveAnchor)
        {
            yield return null;
            // Arrives within 1 unit (squared distance below 1) or as soon as it drops below the
            // anchor's height.
            if (Vector3.SqrMagnitude(transform.position - platformAnchor.position) < 1)
            {
                ArriveAnchor();
            }
            else if (transform.position.y < platformAnchor.position.y)
            {
                ArriveAnchor();
            }
        }
    }

    private void ArriveAnchor()
    {
        this.currentEnemy.GetComponent<IEquipment>().DisArm(1);
        isArriveAnchor = true;

        transform.parent = platformAnchor;
        transform.localPosition = Vector3.zero;
        this.gameObject.layer = LayerMask.NameToLayer("Platform");
        this.gameObject.tag = "Platform";
        this.GetComponent<Rigidbody2D>().isKinematic = true;
        this.interactiveScript.enabled = true;
    }

    protected override void OnDestroy()
    {
        if (dropTrigger != null)
        {
            dropTrigger.PlatformDestroy();
        }

        base.OnDestroy();
    }

    #region Unity WorkFlows
    protected override void CheckDie()
    {
        if (health.currHP <= 0)
        {
            this.gameObject.layer = LayerMask.NameToLayer("IgnoreTrigger");
            this.gameObject.tag = "Ignore";
            PlayDieEffect(.5f);
            HeroManager.S.UnparentHeroesFromDestroyedObject(rootTransform);
            currentEnemy.GetComponent<IEquipment>().DisArm(1);
            this.StopCoroutine("StartCheckAnchor");
            StartCoroutine(DoDestroy(rootTransform));
        }
    }
    #endregion

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        // handle platform collision:
        if (currentEnemy != null)
        {
            currentEnemy.HitObject(collision);
        }
    }
}
