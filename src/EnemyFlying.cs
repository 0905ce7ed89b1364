/*
 * Enemy that flies at its starting height with gravity off. Stopping without freezing Y turns
 * gravity on so it falls. ResumeMovement then tweens it back to originY over one second before
 * resuming normally.
 */
using UnityEngine;

public class EnemyFlying : Enemy
{
    protected float originY;

    protected override void Start() {
		base.Start();
        originY = transform.position.y;
        rigidBody2D.gravityScale = 0;
        _isFlying = true;
    }

    public override void StopMovement(bool freezeX, bool freezeY) {
        
        if (_tweenID > -1) {
            LeanTween.cancel(_tweenID);
            _tweenID = -1;
        }
        CancelInvoke("CheckReturnFly");

        base.StopMovement(freezeX, freezeY);

        if (!freezeY) {
            // ResumeMovement treats nonzero gravity as having fallen.
            rigidBody2D.gravityScale = 1;
        }
    }

    private int _tweenID = -1;
    public override void ResumeMovement() {
        if (rigidBody2D.gravityScale != 0) {
            rigidBody2D.gravityScale = 0;
            var tween = LeanTween.move(gameObject, new Vector3(transform.position.x, originY, 0), 1);
            _tweenID = tween.id;
            // After the tween, CheckReturnFly calls ResumeMovement again, which now sees zero
            // gravity and takes the base branch.
            Invoke("CheckReturnFly", 1f);
        } else {
            base.ResumeMovement();
        }
    }

    protected void CheckReturnFly() {
        ResumeMovement();
    }
}
