/*
 * A ground enemy that moves by translating its transform rather than through physics. It keeps its
 * track animators' Reverse flag in step with its facing, and it unparents whatever rides its
 * moving platform before dying.
 */
using UnityEngine;
using Rewired;

public class EnemyTank : EnemyGround {

  public Transform movingPlatform;
  public Animator[] trackAnimators;

  protected override void Start() {
    base.Start();
    // This runs after base.Start, so the zero mask isn't overwritten by base setup.
    offensiveKnockbackMask = 0;
  }

  protected override void UpdateEnemyMovement() {
    if (!isMovementOverride) {
      if (!isStopMovement) {
        transform.Translate(Vector3.right * (int)direction * speedH * Time.deltaTime);
      }
    }
  }

  public override void Die () {
    movingPlatform.DetachChildren();
    base.Die();
  }

  protected override void Flip () {
    base.Flip();
    // Tracks are set to Reverse whenever the tank faces any way other than right.
    bool reverse = !direction.Equals(Directions.RIGHT);
    foreach (Animator animator in trackAnimators) {
      animator.SetBool("Reverse", reverse);
    }
  }

  public override void ResumeMovement () {
    isStopMovement = false;
    isStunned = false;
    isSlidable = false;
  }
}
