/*
 * Ground enemy that alternates idle and walk phases of random length, starting idle.
 * UpdateEnemyMovement sets the x velocity from the current phase. It switches phase when the timer
 * passes the current line and copies the phase into the Walking animation flag. While movement is
 * overridden it calls CheckMovementinWindfield instead.
 */
using UnityEngine;

public class EnemyFrog : EnemyGround
{
    public float walkTime;
    public float randomWalkTimeOffset;
    public float idleTime;
    public float randomIdleTimeOffset;
    
    private bool isWalking = false;
    private float timeCounter = 0;
    private float timeCheckLine;

    protected override void Start() {
		base.Start();

        isStopMovement = true;
        // Example: idleTime 2 and randomIdleTimeOffset 0.5 give a line between 1.5 and 2.5
        // seconds. An offset larger than the base time can make the line negative, which ends the
        // phase on the next update.
        timeCheckLine = idleTime + UnityEngine.Random.Range(-randomIdleTimeOffset, randomIdleTimeOffset);
    }

    protected override void UpdateEnemyMovement() {
        if (!isMovementOverride) {
            Vector2 newVelocity = rigidBody2D.velocity;
            if (!isStopMovement) {
                newVelocity.x = speedH * (int)direction;
            } else {
                newVelocity.x = 0;
            }
            rigidBody2D.velocity = newVelocity;

            timeCounter += Time.deltaTime;

            if (timeCounter >= timeCheckLine) {
                if (!isWalking) {
                    isStopMovement = false;
                    timeCheckLine = walkTime + UnityEngine.Random.Range(-randomWalkTimeOffset, randomWalkTimeOffset);
                    timeCounter = 0;
                    isWalking = true;
                } else {
                    isStopMovement = true;
                    timeCheckLine = idleTime + UnityEngine.Random.Range(-randomIdleTimeOffset, randomIdleTimeOffset);
                    timeCounter = 0;
                    isWalking = false;
                }
            }

            anim.SetBool("Walking", isWalking);
        } else {
            CheckMovementinWindfield();
        }
    }

    protected override void CheckCliff() {
        // Cliffs are checked only while walking.
        if (isWalking) {
            base.CheckCliff();
        }
    }

    protected override void CheckHitObject(Collision2D collision) {
        // If collision.point is not "behind" Frog, then turn around to prevent clipping
        if (IsPointInFront(collision.contacts[0].point, 45f)) {
            Flip();
        }
    }
}
