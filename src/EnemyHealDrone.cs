/*
 * Floating drone that fires rockets at targets in front and, when its health is low, lands and
 * heals up to a higher threshold. Fire and CheckAfterAttack run from animation events: after each
 * shot it heals if low, attacks again while targets remain, or resumes walking. isRegainHealth and
 * isAttacking keep hits and new sightings from interrupting either phase.
 */
using UnityEngine;
using System.Collections;

public class EnemyHealDrone : EnemyFloat
{
    private const string kAnimParam_Walk = "Walk";
    private const string kAnimParam_Land = "Land";

    public GameObject rocketPrefab;
    public Transform rocketAnchor;

    protected bool isRegainHealth;
    public float startRegainAmount = 25f;
    public float finishRegainAmount = 40f;
    public float regainHealthRate = 1f;
    public int regainHealthAmount = 1;

    public float bulletSpeed = 5f;
    public float bulletExistTime = 8f;

    [FMODUnity.EventRef]
    public string sfxShoot = "event:/enemy/grenadier_soldier/shoot";

    #region Override able methods
    public override void GetHit(DestructibleDamage collisionDestruct)
    {
        // Hits during healing or attacking never start a heal; otherwise HP at or below
        // startRegainAmount (25 by default) does.
        if (isRegainHealth || isAttacking) { return; }

        if (destructible.GetHP() <= startRegainAmount)
        {
            StartRegainHealth();
        }
    }

    protected override void Attack()
    {
        anim.SetBool(kAnimParam_Walk, false);
        base.Attack();
    }
    #endregion

    #region Health Function
    protected void StartRegainHealth()
    {
        // Stores the current height in originY before landing.
        originY = transform.position.y;
        StopMovement(true, false);
        anim.SetBool(kAnimParam_Walk, false);
        anim.SetBool(kAnimParam_Land, true);

        isRegainHealth = true;
        StartCoroutine(RegainHealth());
    }

    private IEnumerator RegainHealth()
    {
        // Adds regainHealthAmount every regainHealthRate seconds, the first at once: from 20 HP
        // with the defaults it takes 20 ticks, about 20 seconds, to reach 40.
        while (destructible.GetHP() < finishRegainAmount)
        {
            destructible.IncreaseHealth(regainHealthAmount);
            yield return new WaitForSeconds(regainHealthRate);
        }

        FinishRegainHealth();
    }

    protected void FinishRegainHealth()
    {
        anim.SetBool(kAnimParam_Land, false);
        anim.SetBool(kAnimParam_Walk, true);
        ResumeMovement();

        isRegainHealth = false;
    }
    #endregion

    #region Animation Event
    protected void Fire()
    {
        GameObject go = Instantiate(
            rocketPrefab, rocketAnchor.position, Quaternion.identity);
        Vector3 scale = go.transform.localScale;
        // Multiplies the x scale by (int)direction to mirror the rocket toward the facing side.
        scale.x *= (int)direction;
        go.transform.localScale = scale;

        var bulletScript = go.GetComponent<Projectile>();
        bulletScript.SetBullet(direction, 0, bulletSpeed);
        bulletScript.SetExistTime(bulletExistTime);
        MusicManager.S.PlayShot(sfxShoot, rocketAnchor.position);
    }

    protected void CheckAfterAttack()
    {
        if (destructible.GetHP() <= startRegainAmount)
        {
            // Low health after a shot switches straight from attacking into healing.
            FinishAttack();
            StartRegainHealth();
        }
        else
        {
            if (frontViewField.targets.Count > 0)
            {
                Attack();
            }
            else
            {
                anim.SetBool(kAnimParam_Walk, true);
                ResumeMovement();
                FinishAttack();
            }
        }
    }
    #endregion

    #region IViewField
    protected override void SeeFrontTargetIn(GameObject target)
    {
        if (!isAttacking && !isRegainHealth)
        {
            StopMovement();
            Attack();
        }
    }
    #endregion
}
