using UnityEngine;

/// <summary>
/// Enemy that turns around when approached or hit from behind, stays that way for a while, then may
/// turn back.
/// </summary>
public class EnemyBugRolyPolyFatFlip : EnemyGround {

	public float FlipResponeTime;
	public float FlipBackTime;

	private bool freezeFlip;
	private Directions originDir;

	/// <summary>
	/// The frame guard stops the same contact, say a hit and a rear sighting, from flipping twice
	/// in one frame.
	/// </summary>
	private int _lastSeeTargetFrame = 0; // sometimes the event gets called twice

    public override void GetHit (DestructibleDamage collisionDestruct)
	{
		TryFlip(collisionDestruct.gameObject);
		base.GetHit( collisionDestruct );
	}

	void TryFlip(GameObject target)
	{
        if (this.freezeFlip || _lastSeeTargetFrame == Time.frameCount)
        {
            return;
        }
        _lastSeeTargetFrame = Time.frameCount;

        Rigidbody2D rbody = target.GetComponent<Rigidbody2D>();
        if (rbody)
        {
            float vx = rbody.velocity.x;
            // A still body falls back to its facing, read from the sign of its scale.
            float dir = (vx != 0 ? vx : Mathf.Sign(target.transform.lossyScale.x));
            // A flip happens only when the mover travels the way this enemy faces, which means it
            // is coming from behind.
            if (dir * (int)this.direction > 0)
            {
                DoFlip();
            }
            return;
        }
        else if (target.layer == Layers.PlayerWeapon)
        {
            var destructible = target.GetComponent<DestructibleWeaponEquipment>(); // trap setups are on the sword collider...
            // The sword collider reports traps through its root, so hits on traps are ignored.
            if (destructible != null && destructible.rootTransform.gameObject.layer == Layers.Trap)
            {
                // Do not flip if player is attacking traps.
                return;
            }
        }

        var weapon = target.GetComponent<HeroWeapon>();
        if (weapon != null)
        {
            // Decide which direction the enemy needs to flip
            float spinnardDirection = this.transform.position.x - weapon.controlHero.transform.position.x;
            // The flip happens when the enemy stands on the side it is facing away from the hero.
            if (spinnardDirection * (int)direction > 0) // enemies can't face each other
            {
                DoFlip();
            }
        }
        else
        {
            // The object the enemy sees is not its target and is not its weapon... let's flip anyway
            DoFlip();
        }
	}

	void DoFlip(){
		if (!freezeFlip) {
			// originDir is the facing before the flip; FlipBack turns the enemy back to it unless
			// something has already done so.
			originDir = direction;
			Flip ();
			rearViewField.enabled = false;
			freezeFlip = true;
			// Flip back
			if (FlipBackTime > 0f) {
				Invoke ("FlipBack", FlipBackTime);
			}
			// The rear field stays off until the flip back and the response time have both passed.
			Invoke ("UnfreezeFlip", FlipResponeTime + FlipBackTime);
		}
	}

	void FlipBack()
	{
		if (originDir != direction) {
			Flip ();
		}
	}

	void UnfreezeFlip(){
		rearViewField.enabled = true;
		freezeFlip = false;
	}

	protected override void SeeRearTargetIn(GameObject target)
	{
		TryFlip(target);
	}
}
