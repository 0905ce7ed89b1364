/*
 * Checkpoint on a moving platform that snaps the platform to snapToPoint before running the base
 * checkpoint move.
 */
using UnityEngine;

public class LevelCheckpointMovingPlatform : LevelCheckpoint
{
	public MovingPlatform movingPlatform;
	public Transform snapToPoint;

	public override void MoveToCheckpoint ()
	{
		movingPlatform.TrySnapToPoint (snapToPoint);
		base.MoveToCheckpoint ();
	}
}
