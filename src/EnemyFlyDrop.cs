/*
 * Makes a hovering enemy that drops onto a target seen below and then flies back to its height.
 * CheckAttack casts down from two side probes as far as the target's height and attacks only if
 * neither hits ground, otherwise it checks again a second later. Attack disables the view field
 * and schedules ResumeMovement after the fall time plus stayOnGroundTime; ResumeMovement then
 * tweens the enemy back up to originY and calls CheckReturnFly and resetVar once it arrives.
 */
using UnityEngine;

public class EnemyFlyDrop : EnemyFlying, IViewField
{
    private float flyUpTime;
    public float stayOnGroundTime = 1.5f;
    public float flyUpSpeed = .8f;
    protected RaycastHit2D hitL;
    protected RaycastHit2D hitR;
    public Transform groundCheck;
    public LayerMask whatIsGround;
    public Transform groundCheckL;
    public Transform groundCheckR;
    public Collider2D viewField;
    public AudioClip s_playerDamaged;
    public AudioClip s_baseDamaged;

    protected override void Attack()
    {
        if (isAttacking)
            return;

        isAttacking = true;
        viewField.enabled = false;
        // Find distance to Target
        float distToTarget = Mathf.Abs(transform.position.y - targets[0].transform.position.y);
        StopMovement(true, false);

        // Compute t = sqrt(2h/g)
        float dropTime = Mathf.Sqrt(2 * distToTarget / Mathf.Abs(Physics2D.gravity.y));
        // Targets are cleared so the view field, enabled again by resetVar, starts fresh.
        targets.Clear();
        Invoke("ResumeMovement", dropTime + stayOnGroundTime);
    }

    public override void ResumeMovement()
    {
        // Nonzero gravity means the enemy is on the ground after a drop; otherwise it is already
        // hovering and only its constraints and flags are restored.
        if (rigidBody2D.gravityScale != 0)
        {
            rigidBody2D.gravityScale = 0;

            Vector3 position = this.transform.position;
            float distance = Mathf.Abs(position.y - originY);
            // Fly-up time at constant speed, e.g. 4 units at 0.8 gives 5 seconds.
            flyUpTime = distance / flyUpSpeed;
            //do it with LeanTween
            position.y = originY;
            LeanTween.move(gameObject, position, flyUpTime);
            Invoke("CheckReturnFly", flyUpTime);
            Invoke("resetVar", flyUpTime);
        }
        else
        {
            // XOR is applied only when the flag is set, so here it always clears FreezePositionX.
            if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
                rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
            rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionY;
            isStopMovement = false;
            isStunned = false;
            isSlidable = false;
        }
    }

    protected void CheckAttack()
    {
        if (targets.Count != 0 && !isAttacking)
        {
            float distToTarget = Mathf.Abs(transform.position.y - targets[0].transform.position.y);
            hitL = Physics2D.Raycast(groundCheckL.position, Vector2.down, distToTarget, whatIsGround);
            hitR = Physics2D.Raycast(groundCheckR.position, Vector2.down, distToTarget, whatIsGround);

            if (hitL.collider == null && hitR.collider == null)
            {
                // Any pending retry is cancelled first so at most one CheckAttack is scheduled.
                CancelInvoke("CheckAttack");
                Attack();
            }
            else
            {
                CancelInvoke("CheckAttack");
                Invoke("CheckAttack", 1);
            }
        }
    }

    /// <summary>
    /// Ends the drop cycle by reopening the view field for the next target.
    /// </summary>
    private void resetVar()
    {
        isStopMovement = false;
        isAttacking = false;
        viewField.enabled = true;
    }

    public void SeeTargetIn(int viewFieldNum, GameObject target)
    {
        TryAddTarget(target);

        if (isAttacking == false)
            CheckAttack();
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target)
    {
        TryRemoveTarget(target);
    }
}
