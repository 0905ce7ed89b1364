/*
 * Summoner that walks for walkToSummonTime seconds, then, once grounded, stops and plays the float
 * animation, landing after summonTime. SummonSoldier spawns a soldier at each active child of
 * summonAnchor whose spot is clear of ground, and FinishMagic resumes walking. The walking timer
 * is a coroutine stopped and started by name through the StopMovement and ResumeMovement
 * overrides, so any stop pauses the count without resetting it.
 */
using UnityEngine;
using System.Collections;

public class EnemySoldierSummoner : EnemyGround {
    public GameObject soldierPrefab;
    public Transform summonAnchor;
    public float summonTime = 2f;
    public float walkToSummonTime = 10f;
    protected float walkTimeCounter;
    protected bool isWalking;

    protected override void Start() {
        base.Start();
        isWalking = true;
        StartCoroutine("StartRecordWalkingTime");
    }

    IEnumerator StartRecordWalkingTime() {
        while (true) {
            if (isWalking) {
                walkTimeCounter += Time.deltaTime;
                // While airborne the counter keeps growing, so the summon begins on the first
                // grounded frame after the time is reached.
                if (walkTimeCounter >= walkToSummonTime && grounded) {
                    walkTimeCounter = 0;
                    StopMovement();
                    PlayAnimation("Float");
                    isWalking = false;
                    Invoke("FinishFloat", summonTime);
                }
            }
            yield return null;
        }
    }

    protected void FinishFloat() {
        PlayAnimation("Land");
    }
    
    protected void SummonSoldier() {
        // Shared buffer from DamageManager, so the overlap query allocates nothing; only the
        // returned count is used.
        Collider2D[] results = Singleton<DamageManager>.Instance.overlapResults;
        foreach (Transform anchor in summonAnchor) {
            // Iteration ends at the first inactive child, which skips every later anchor too.
            if (anchor == summonAnchor || !anchor.gameObject.activeSelf) {
                break;
            }

            // Any ground collider within a 0.3 radius of the anchor blocks spawning there.
            int count = Physics2D.OverlapCircleNonAlloc((Vector2)anchor.position, 0.3f, results, whatIsGround);
            if (count == 0) {
                GameObject soldier = Instantiate(soldierPrefab, anchor.position, Quaternion.identity);
                Enemy enemy = soldier.GetComponent<Enemy>();
                // Spawned soldiers face the summoner's direction and inherit its TD spawn flag.
                enemy.direction = direction;
                enemy.SetIsSpawnedForTD(isSpawnedForTD);
            }
        }
    }

    protected void FinishMagic() {
        ResumeMovement();
    }

    public override void StopMovement() {
        base.StopMovement();
        StopCoroutine("StartRecordWalkingTime");
    }

    public override void ResumeMovement() {
        base.ResumeMovement();
        isWalking = true;
        StartCoroutine("StartRecordWalkingTime");
    }
}
