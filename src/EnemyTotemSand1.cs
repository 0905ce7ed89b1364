/*
 * A ground totem that alternates between idle and walking phases of random length and stays
 * stunned for a while after being hit. UpdateEnemyMovement advances timeCounter each frame. While
 * stunned, it waits out stunnedTime, then wakes and starts a new idle phase. Otherwise, once
 * timeCounter reaches timeCheckLine, it switches between idle and walking. StartIdle,
 * DefensiveKnockBack and GetStun all zero the counter. GetStun replaces stunnedTime until
 * ResetStunTime restores the value saved in Start.
 */
using UnityEngine;
using Rewired;

public class EnemyTotemSand1 : EnemyGround {
  public float stunnedTime;
  protected float originalStunnedTime;
  private bool isWalking;
  public float walkTime;
  public float randomWalkTimeOffset;
  public float idleTime;
  public float randomIdleTimeOffset;
  private float timeCounter;
  private float timeCheckLine;

  protected override void Start () {
    base.Start();
    originalStunnedTime = stunnedTime;
    isStopMovement = true;
    isShiftEnemy = true;
    // With idleTime 2 and randomIdleTimeOffset 0.5, the first idle phase lasts between 1.5 and 2.5
    // seconds.
    timeCheckLine = idleTime + Random.Range(-randomIdleTimeOffset, randomIdleTimeOffset);
  }

  protected override void UpdateEnemyMovement () {
    if (!isMovementOverride) {
      // Translation isn't tied to the phase timer; CanMoveForward alone decides whether the totem
      // moves this frame.
      if (CanMoveForward()) {
        transform.Translate(Vector3.right * (int)direction * speedH * Time.deltaTime);
      }
      if(isStunned)
      {
        // The stun reuses timeCounter, which is why every entry into a stun zeroes it first.
        timeCounter += Time.deltaTime;
        if(timeCounter > stunnedTime)
        {
          timeCounter = 0;
          isWalking = false;
          anim.SetTrigger("WakeUp");
          timeCheckLine = idleTime + Random.Range(-randomIdleTimeOffset, randomIdleTimeOffset);
          isStunned = false;
        }
      }
      else
      {
        timeCounter += Time.deltaTime;
        if(timeCounter >= timeCheckLine)
        {
          if(!isWalking)
          {
            isStopMovement = false;
            anim.SetBool("Walk", true);
            // The walk length is drawn the same way as the idle length, using walkTime and
            // randomWalkTimeOffset.
            timeCheckLine = walkTime + Random.Range(-randomWalkTimeOffset, randomWalkTimeOffset);
            timeCounter = 0;
            isWalking = true;
          }
          else
          {
            StartIdle();
          }
        }
      }
    }
  }

  public void WakeUp()
  {
    isStunned = false;
  }

  public override void Land()
  {
    // Landing freezes horizontal position; DefensiveKnockBack lifts this freeze so the knockback
    // force can push the totem sideways.
    rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
  }

  public override void ResumeMovement () {
    isStopMovement = false;
    isStunned = false;
    isSlidable = false;
  }

  protected override void CheckCliff () {
    if(isWalking)
      base.CheckCliff();
  }

  protected void StartIdle()
  {
    isStopMovement = true;
    anim.SetBool("Walk", false);
    timeCheckLine = idleTime + Random.Range(-randomIdleTimeOffset, randomIdleTimeOffset);
    timeCounter = 0;
    isWalking = false;
  }

  public override void OffensiveKnockBack()
  {
    // The totem turns only while walking; an idle or stunned totem ignores offensive knockback.
    if(!isStopMovement)
      Flip();
  }

  public override void DefensiveKnockBack(Vector2 force, Directions toward)
  {
    timeCounter = 0;
    isStunned = true;
    isStopMovement = true;
    anim.SetBool("Walk", false);
    if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) {
      // XOR removes only the FreezePositionX bit; the check above stops it from setting the bit
      // when it is already clear.
      rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
    }
    anim.SetTrigger("GetHit");
    base.DefensiveKnockBack(force, toward);
  }

  public override void GetStun(float stunTime)
  {
    // Cancelling drops any pending ResetStunTime, so an older timer can't restore stunnedTime
    // partway through a newer stun.
    CancelInvoke();
    anim.SetTrigger("GetHit");
    anim.SetBool("Walk", false);
    timeCounter = 0;
    isStunned = true;
    stunnedTime = stunTime;
    isStopMovement = true;
    Invoke("ResetStunTime", stunTime);
  }

  private void ResetStunTime()
  {
    stunnedTime = originalStunnedTime;
  }

  protected override void CheckHitObject (Collision2D collision) {
    ContactPoint2D hitPoint = collision.contacts[0];
    // Only contacts that IsPointInFront accepts with 45 are handled; a player hit there sends the
    // totem into idle.
    if (IsPointInFront(hitPoint.point, 45f)) {
      int hitLayer = hitPoint.collider.gameObject.layer;
      if (hitLayer.Equals(Layers.Player)) {
        StartIdle();
      } else if (Layers.IsMatch(hitLayer, offensiveKnockbackMask)) {
        OffensiveKnockBack();
      } else if (Layers.IsMatch(hitLayer, unattackableLayer)) {
        HitUnAttackableObject();
      }
    }
  }

  /// <summary>
  /// The empty overrides make entering or leaving a wind field do nothing for this enemy.
  /// </summary>
  public override void EnterWindField (WindField enterWindField) {}

  public override void ExitWindField (WindField exitWindField) {}
}
