/*
 * Drives a ground enemy that stops and plays a "Fire" animation when a target enters its front
 * view, then launches a horizontal projectile the way it faces. Attack sets isAttacking and halts
 * movement. CheckAfterAttack attacks again while frontViewField still holds targets, or else
 * resumes walking and clears the flag.
 */
using UnityEngine;
using Rewired;

public class EnemyDerplTank : EnemyGround {
  public GameObject weaponProjectil;
  public float bulletExistTime;
  public float bulletSpeed;
  public Transform firePoint;

  [FMODUnity.EventRef]
  public string sfxFire = "event:/enemy/spidermech/missile_fire";

  protected override void Update () {
    base.Update();
    anim.SetFloat("Speed", Mathf.Abs(rigidBody2D.velocity.x));
    anim.SetFloat("VSpeed", rigidBody2D.velocity.y);
    anim.SetBool("Ground", grounded);
  }

  protected override void Attack () {
    isAttacking = true;
    StopMovement();
    anim.SetTrigger("Fire");
  }

  protected void CheckAfterAttack()
  {
    if(frontViewField.targets.Count == 0)
    {
      ResumeMovement();
      isAttacking = false;
    }
    else
      Attack();
  }

  public void Fire()
  {
    MusicManager.S.PlayShot(sfxFire, firePoint.position);
    GameObject weapon = Instantiate(weaponProjectil, firePoint.position, Quaternion.identity);
    // Casting direction to int gives its sign, so a left-facing tank mirrors the projectile's
    // scale.
    weapon.transform.localScale *= (int)direction;
    Projectile projectile = weapon.GetComponent<Projectile>();
    projectile.SetExistTime(bulletExistTime);
    projectile.toward = direction;
    // With direction -1 and bulletSpeed 8, the velocity is (-8, 0, 0).
    weapon.GetComponent<Rigidbody2D>().velocity = new Vector3((int)direction, 0, 0) * bulletSpeed;
  }


  protected override void SeeFrontTargetIn (GameObject target) {
    // The isAttacking guard keeps a new target from restarting an attack already in progress.
    if(!isAttacking)
      Attack();
  }
}
