/*
 * A ground soldier that starts an attack when a target enters its view fields and halts while
 * attacking. Its projectile gets a velocity that arcs it to the nearest target's horizontal
 * distance. CheckAttack and CheckAfterAttack decide, from the attack flag and the target list,
 * whether to attack again, resume walking or finish.
 */
using UnityEngine;

public class EnemySoldierBomb : EnemyGround, IViewField
{
    public GameObject weaponProjectil;
    public float bulletExistTime;
    public float bulletSpeed;
    public Transform firePoint;

    protected override void Start()
    {
        base.Start();
    }

    public void CheckAttack()
    {
        if (isAttacking)
            Attack();
        else
            isStopMovement = false;
    }

    protected override void Attack()
    {
        base.Attack();
        StopMovement();
    }

    protected void Fire()
    {
        GameObject projectile = Instantiate(weaponProjectil, firePoint.position, Quaternion.identity);
        // Multiplying by the facing sign mirrors the projectile for leftward throws.
        projectile.transform.localScale *= (int)direction;
        var projScript = projectile.GetComponent<Projectile>();
        projScript.SetExistTime(bulletExistTime);
        projScript.toward = direction;

        // This 5-unit range is used when there are no targets.
        float targetDistance = 5f;
        if (targets.Count > 0)
        {
            Hero target = GetClosestTargetHero();
            targetDistance = Mathf.Abs(target.transform.position.x - firePoint.position.x);
        }
        float throwingDistance = targetDistance;
        // Since duration is distance / bulletSpeed, xStep always equals bulletSpeed. The upward
        // speed, half of gravity times duration, lands the projectile back at launch height after
        // that duration. Example: distance 10 and speed 5 give duration 2, x speed 5 and y speed
        // 9.81.
        float duration = throwingDistance / bulletSpeed;
        float xStep = throwingDistance / duration;
        float yv = (Physics2D.gravity.y * duration) / 2f;
        projectile.GetComponent<Rigidbody2D>().velocity = new Vector3((int)direction * xStep, -yv, 0);
    }

    protected override void FinishAttack()
    {
        base.FinishAttack();
        ResumeMovement();
    }

    public void CheckAfterAttack()
    {
        if (targets.Count == 0)
            FinishAttack();
    }

    #region IViewField
    public void SeeTargetIn(int viewFieldNum, GameObject target)
    {
        TryAddTarget(target);
        if (!isAttacking)
            Attack();
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target)
    {
        TryRemoveTarget(target);
    }
    #endregion IViewField
}
