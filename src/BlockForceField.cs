/*
 * A block that switches on its force-field collider once built; its empty FixedUpdate skips the
 * base physics step and the wind check.
 */
using UnityEngine;

public class BlockForceField : Block{

	public Collider2D forceFieldCollider;

	protected override void FixedUpdate()
	{
	}
	
	public override void SetBlock()
	{
		base.SetBlock();
		forceFieldCollider.enabled = true;
	}
}
