/*
 * A block that switches on its wind-platform collider once built.
 */
using UnityEngine;

public class BlockWindPlatform : Block{

	public Collider2D windPlatform;
	
	public override void SetBlock()
	{
		base.SetBlock();
		windPlatform.enabled = true;
	}
}
