/*
 * A ninja that teleports beside its target: AttackDecision captures a landing point, Hide turns
 * off the body collider, and Teleport turns it back on and moves there. The attack move just holds
 * still.
 */
using UnityEngine;

public class EnemyNinjaTeleport : EnemyThiefSword {
    private Vector2 lockOnPosition;

    public float teleportSpacing = 0.2f;

    [FMODUnity.EventRef]
    public string sfxTeleportStart = "event:/enemy/teleport_soldier/teleport_start";
    [FMODUnity.EventRef]
    public string sfxTeleportEnd = "event:/enemy/teleport_soldier/teleport_end";

    protected override void AttackDecision() {
        base.AttackDecision();

        if (_currTarget != null) {
            // The point is fixed here, so the ninja lands where the target was at decision time.
            lockOnPosition = GetTeleportPos(_currTarget);            
        }
    }

    protected void Hide() {
        bodyCollider.enabled = false;        
        MusicManager.S.PlayShot(sfxTeleportStart, transform.position);
    }

    protected void Teleport() {
        bodyCollider.enabled = true;
        // Starts afterimages only when they aren't already running on their own.
        if (_afterImage != null && !_afterImage.autoRun) {
            _afterImage.StartGenerateSpriteRender();
        }
        rigidBody2D.velocity = Vector2.zero;
        transform.position = lockOnPosition;
        isAttacking = true;

        MusicManager.S.PlayShot(sfxTeleportEnd, lockOnPosition);
    }

    private Vector2 GetTeleportPos(GameObject curTarget) {        
        // Without a target the previous lock-on point is kept.
        if (curTarget == null) return lockOnPosition;

        Bounds targetBound = curTarget.GetComponent<Collider2D>().bounds;
        Bounds ownerBound = bodyCollider.bounds;

        Vector2 pos = targetBound.center;
        // Places the ninja just past the target on the far side: with target half width 0.5, own
        // 0.4 and spacing 0.2, a target at x 10 seen from x 5 gives 11.1.
        float offsetX = targetBound.extents.x + ownerBound.extents.x + teleportSpacing;
        pos.x += (targetBound.center.x > ownerBound.center.x) ? offsetX : -offsetX;
        pos.y += targetBound.extents.y * 0.5f + ownerBound.extents.y;

        Collider2D[] results = Singleton<DamageManager>.Instance.overlapResults;        
        int count = Physics2D.OverlapCircleNonAlloc(pos, ownerBound.extents.x, results, unattackableLayer);
        // If that spot overlaps unattackable geometry, use the near side instead (8.9 in that
        // example).
        if (count > 0) {
            pos.x = targetBound.center.x + ((targetBound.center.x > ownerBound.center.x) ? -offsetX : offsetX);
        }

        return pos;
    }

    protected override void AttackMove() {
        isMovementOverride = true;
        rigidBody2D.velocity = Vector2.zero;
    }

}
