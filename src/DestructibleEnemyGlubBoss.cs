/*
 * Extends a destructible enemy so the linked boss controller gets a knock-back each time health
 * falls another knockBackDamage below max, and so its one-time death also tells the level manager
 * to finish tower defense.
 */
using UnityEngine;

public class DestructibleEnemyGlubBoss : DestructibleEnemy
{
    public GlubBossController glubglubBoss;

    public int knockBackDamage = 100;

    private int knockBackCheck;

    #region MonoBehaviour
    protected override void Start()
    {
        base.Start();
        // First knock-back threshold, e.g. maxHP 500 with knockBackDamage 100 gives 400.
        knockBackCheck = health.maxHP - knockBackDamage;
    }
    #endregion

    public override void TakeDamage(int damage, EquipmentColor damageEquipColor = null)
    {
        base.TakeDamage(damage, damageEquipColor);
        // At most one knock-back per hit, since the threshold drops by a single step: a hit from
        // 500 to 250 triggers once and leaves the threshold at 300, which the next hit crosses at
        // once.
        if (health.currHP <= knockBackCheck)
        {
            knockBackCheck -= knockBackDamage;
            glubglubBoss.GetKnockBack();
        }
    }

    protected override void CheckDie()
    {
        // isDie makes the death sequence run only once even if CheckDie is called again.
        if (health.currHP <= 0 && !isDie)
        {
            isDie = true;
            PlayDieEffect(.5f);
            var poolMgr = PoolManager.S;
            if (stunStarObject != null) { poolMgr.PutObject(poolMgr.fxStun, stunStarObject); }

            if (isTransfertoResource)
            {
                spawnResource = Instantiate(transferObject, transform.position, Quaternion.identity);
                spawnResource.GetComponent<Rigidbody2D>().velocity = bounceForce;
            }

            if (isWithEnemyScript)
            {
                currentEnemy.Die();
            }

            StartCoroutine(DoDestroy(enemyRoot));
            EnemyLevelManager.S.FinishTowerDefense();
        }
    }
}
