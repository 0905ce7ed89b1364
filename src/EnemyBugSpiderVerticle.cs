/*
 * A spider that travels on a thread, drawn from its starting point to its current position. Each
 * move keeps its X and goes only vertically, interpolated in a coroutine at speedH, and
 * doingAction tells ReachTarget what to do on arrival. Going to a target (1) wraps it, spawns an
 * egg and kills it, then returns to the nest. Going back (2) starts another return move, and
 * arriving from that move (0) kills a nest spider. A standalone spider instead shuttles between
 * moveAnchor[0] and moveAnchor[1]. Nest spiders report their death and current action to
 * belongedNest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyBugSpiderVerticle : Enemy {

    public SpiderVertical_Nest belongedNest;
    public GameObject spiderEgg;
    public Transform[] moveAnchor;
    
    public LineRenderer spiderLine;

    protected int doingAction = 0; // 0: going to hifinding; 1: going to the target to hit; 2: moving realy fast back to the nest
    protected GameObject currentTarget;

    /// <summary>
    /// State shared with the StartMove coroutine, filled in by MoveTowardTarget or MoveBack just
    /// before it starts.
    /// </summary>
    protected float distCovered;
    protected float fracJourney;
    protected float journeyLength;
    protected float startTime;

    protected Vector3 moveStartPoint = Vector3.zero;
    protected Vector3 moveEndPoint = Vector3.zero;

    public float wrapTime = 2f; // when power growed, this value can be smaller to avoid accident of pushes
    public bool isNestEnemy = true;

    protected override void Start() {
        base.Start();

        // Both ends start at the spawn point; only end 1 follows the spider, so end 0 stays as the
        // thread's anchor.
        spiderLine.SetPosition(0, transform.position);
        spiderLine.SetPosition(1, transform.position);

        if(!isNestEnemy) {
            MoveTowardTarget(moveAnchor[1].gameObject, 2);
        }
    }

    /// <summary>
    /// Left empty because position is driven by the StartMove coroutine, not by the base movement
    /// update.
    /// </summary>
    protected override void UpdateEnemyMovement() {
        
    }

    public void WaitAndMoveToward(GameObject target, int action, float delayTime) {
        StartCoroutine(PrepareMove(target, action, delayTime));
    }

    IEnumerator PrepareMove(GameObject target, int action, float delayTime) {
        yield return new WaitForSeconds(delayTime);
        MoveTowardTarget(target, action);
    }

    public void MoveTowardTarget(GameObject target, int action) {

        // With no target the nest is told the spider died with action 0 and no move starts.
        if(target == null) {
            belongedNest.SpiderDie(0);
            return;
        }

        doingAction = action;
        moveStartPoint = transform.position;
        currentTarget = target;
        // Only the target's Y is used: from (3, 5) toward a target at (8, 1) the end point is (3,
        // 1), giving a length of 4.
        moveEndPoint = new Vector3(this.transform.position.x, target.transform.position.y, 0f);
        journeyLength = Vector3.Distance(moveStartPoint, moveEndPoint);
        startTime = Time.time;
        StartCoroutine("StartMove");
    }

    public void MoveBack(Vector3 towardPosition) {
        doingAction = 0;
        moveStartPoint = transform.position;
        moveEndPoint = towardPosition;
        journeyLength = Vector3.Distance(moveStartPoint, moveEndPoint);
        startTime = Time.time;
        StartCoroutine("StartMove");
    }

    IEnumerator StartMove() {
        // Progress is time-based: with speedH 2 and length 4, after one second the fraction is 0.5
        // and the spider sits halfway.
        fracJourney = 0;

        while(fracJourney < 1) {
            UpdateSpiderLine();

            // Translating by the difference places the spider exactly on the interpolated point
            // each frame, cancelling any drift in between.
            transform.Translate(Vector3.Lerp(moveStartPoint, moveEndPoint, fracJourney) - transform.position, Space.World);
            yield return null;

            distCovered = (Time.time - startTime) * speedH;
            fracJourney = distCovered / journeyLength;

            // ReachTarget is called without a last Translate, so the spider stays at the final
            // interpolated point short of the end. A zero-length journey gives an infinite
            // fraction here and ends at once.
            if(fracJourney >= 1f) {
                ReachTarget();
                yield break;
            }
        }
    }

    void UpdateSpiderLine() {
        spiderLine.SetPosition(1, transform.position);
    }

    void ReachTarget() {
        if(doingAction == 0) {
            // finding
            if(isNestEnemy) {
                // After Die nothing else runs, since doingAction 0 matches neither branch below.
                Die();
            } else {
                MoveTowardTarget(moveAnchor[1].gameObject, 2);
                return;
            }
        }

        if(doingAction == 1) {
            // going to the target
            StartCoroutine("StartWrap");
        } else if(doingAction == 2) {
            // going back
            if(isNestEnemy) {
                MoveBack(belongedNest.nestAnchor.position);
            } else {
                MoveBack(moveAnchor[0].position);
            }
        }
    }

    IEnumerator StartWrap() {
        if(currentTarget != null) {
            yield return new WaitForSeconds(wrapTime);

            // Checked again because the target may have been destroyed during the wait; the target
            // must carry a DestructibleEnemy component.
            if(currentTarget != null) {
                Instantiate(spiderEgg, currentTarget.transform.position, Quaternion.identity);
                currentTarget.GetComponent<DestructibleEnemy>().GetEnemyScript().Die();
            }
        }
        // The return to the nest anchor happens whether or not the wrap took place.
        MoveBack(belongedNest.nestAnchor.position);
    }

    public override void Die() {
        base.Die();
        if(isNestEnemy) {
            belongedNest.SpiderDie(doingAction);
        }
    }

}
