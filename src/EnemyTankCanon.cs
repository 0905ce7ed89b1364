/*
 * A tank that also listens to its own view field. A legal target stops movement and starts an
 * attack. Each Fire spawns a bullet and schedules CheckAfterAttack after fireRate seconds, which
 * fires again while targets remain, or else finishes the attack and resumes moving.
 */
using UnityEngine;
using Rewired;

public class EnemyTankCanon : EnemyTank, IViewField {

  public float fireRate = 2f;
  public float bulletSpeed;
  public GameObject weaponbullet;
  public Transform fireAnchor;
  public float bulletExistTime = 0.5f;

  protected GameObject bullet;
  protected Projectile bulletProjectile;
  protected Transform bulletTransform;

  protected override void Attack () {
    base.Attack();
    Fire();
  }

  public void Fire()
  {
    bullet = Instantiate(weaponbullet, fireAnchor.position, Quaternion.identity);
    bulletProjectile = bullet.GetComponent<Projectile>();
    bulletProjectile.SetBullet(direction, 0f, bulletSpeed);
    bulletProjectile.SetExistTime(bulletExistTime);
    // This Invoke chain repeats once every fireRate seconds until the target list empties.
    Invoke("CheckAfterAttack", fireRate);
  }

  private void CheckAfterAttack()
  {
    if(targets.Count != 0)
    {
      Fire();
    }
    else
    {
      FinishAttack();
      ResumeMovement();
    }
  }

  public void SeeTargetIn (int viewField, GameObject target) {
    bool isTargetLegal = TryAddTarget(target);
    // An attack starts only for a target that TryAddTarget accepts, and only when no attack is
    // running.
    if(isTargetLegal && !isAttacking)
    {
      StopMovement();
      Attack();
    }
  }

  public void SeeTargetOut (int viewField, GameObject target) {
    TryRemoveTarget(target);
  }
}
