/*
 * A block that switches on its bounce trigger and view-field target collider only once it is
 * built.
 */
using UnityEngine;

public class BounceBlock : Block {

	public Collider2D bounceTrigger;
	public Collider2D viewFieldTargetCollider;

	public override void SetBlock()
	{
        base.SetBlock();
        bounceTrigger.enabled = true;
        viewFieldTargetCollider.enabled = true;
    }
}
