/*
 * Summoner that reacts to a front target by stopping, playing the float animation and a charge
 * sound, landing after summonTime, and locking out summoning for summonCDTime seconds. When the
 * cooldown ends, CheckAttack unlocks it and summons again at once if a front target remains, so a
 * target that stays in view draws one summon per cooldown. SummonSoldier spawns at each active
 * anchor child that does not overlap ground. Defensive knockback is ignored while movement is
 * stopped.
 */
using UnityEngine;

public class EnemySoldierSummoner2 : EnemyGround {

    [FMODUnity.EventRef]
    public string sfxCharge = "event:/enemy/summoner/charge";
    [FMODUnity.EventRef]
    public string sfxSummon = "event:/enemy/summoner/summon";

    public GameObject soldierPrefab;
    public Transform summonAnchor;
    public float summonTime = 2f;
    public float summonCDTime = 10f;
    protected bool canSummon = true;

    protected void FinishFloat() {
        anim.SetTrigger("Land");
    }

    protected void SummonSoldier() {
        Collider2D[] results = Singleton<DamageManager>.Instance.overlapResults;
        foreach (Transform anchor in summonAnchor) {
            // Stops at the first inactive child, skipping all later anchors.
            if (anchor == summonAnchor || !anchor.gameObject.activeSelf) {
                break;
            }

            // A 0.3 radius circle against whatIsGround; any hit blocks spawning at that anchor.
            int count = Physics2D.OverlapCircleNonAlloc((Vector2)anchor.position, 0.3f, results, whatIsGround);
            if (count == 0) {
                GameObject soldier = Instantiate(soldierPrefab, anchor.position, Quaternion.identity);
                Enemy enemy = soldier.GetComponent<Enemy>();
                enemy.direction = direction;
                enemy.SetIsSpawnedForTD(isSpawnedForTD);
            }
        }
        MusicManager.S.PlayShot(sfxSummon, transform.position);
    }

    protected void FinishMagic() {
        ResumeMovement();
    }

    protected void BeforeSummon() {
        StopMovement(true, false);
        anim.SetTrigger("Float");
        Invoke("FinishFloat", summonTime);
        canSummon = false;
        // Example: with summonTime 2 and summonCDTime 10, it lands 2 seconds in and can summon
        // again 10 seconds after this summon began.
        Invoke("CheckAttack", summonCDTime);
        MusicManager.S.PlayShot(sfxCharge, transform.position);
    }

    protected void CheckAttack() {
        canSummon = true;
        if (frontViewField.targets.Count > 0) {
            BeforeSummon();
        }
    }

    public override void DefensiveKnockBack(Vector2 force, Directions toward) {
        if(!isStopMovement) {
            base.DefensiveKnockBack(force, toward);
        }
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        // While cooling down, front sightings are ignored; CheckAttack rechecks the field when the
        // cooldown ends.
        if(canSummon) {
            BeforeSummon();
        }
    }
}
