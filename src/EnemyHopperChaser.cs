/*
 * Makes a hopping enemy chase the closest target seen in front of it. While jumping, it passes its
 * vertical velocity to the animator. Each frame it casts a ray toward the stored target, against
 * the ground layers only.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnemyHopperChaser : EnemyHopping
{
  protected const string kAnimParam_VelocityY = "VelocityY";

  protected GameObject _target;

  protected override void Update()
  {
    base.Update();

    if (_isJumping) {
      float vspd = rigidBody2D.velocity.y;
      anim.SetFloat(kAnimParam_VelocityY, vspd);
    }

    if (_target != null) {
      Vector2 vectorToTarget = _target.transform.position - transform.position;
      RaycastHit2D[] hits = Singleton<DamageManager>.Instance.raycastHits;
      int hitCount = Physics2D.RaycastNonAlloc(transform.position, vectorToTarget, hits,
        vectorToTarget.magnitude, whatIsGround);
      // A ground hit means the line of sight is blocked, so the closest front target is picked
      // again. Otherwise the enemy flips whenever the target is on the side it isn't facing.
      if (hitCount > 0) {
        _target = frontViewField.GetClosestTarget();
      }
      else if (Mathf.Sign(vectorToTarget.x) != Mathf.Sign((float)direction)) {
        Flip();
      }
    }
  }

  // Called by an animation event.
  public void FallEvent() {}

  protected override void SeeFrontTargetIn(GameObject target) {
    _target = frontViewField.GetClosestTarget();
  }
}
