/*
 * A pickable item that, once picked up, tells its bound BaitFlower to start spawning, if one is
 * set.
 */
using UnityEngine;

public class TriggeredPickableBait : TriggeredPickableItem
{
	public BaitFlower bindFlower;

	protected override void ObjectPicked()
	{
		base.ObjectPicked();
		if (bindFlower != null)
		{
			bindFlower.StartSpawn();
		}
	}
}
