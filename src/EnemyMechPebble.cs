/*
 * Declares settings for a pebble enemy that turtles into a rolling body. It is marked obsolete and
 * declares no methods.
 */
using UnityEngine;

[System.Obsolete("Use EnemyMechPebbleExplodable instead with isExplodable=false")]
public class EnemyMechPebble : EnemyGround {

	public float changeBackTime = 3f;
	public float turtleCDTime = 4f;
	public int stunrequiredHit = 3;
	public bool canTurtle = true;
	public Vector2 addBounceForce = new Vector2(3, 5); 
	public Color turtleColor;
	public Collider2D rotateCollider;

	public GameObject regularBody;
	public GameObject rollingBody;

	[HideInInspector]
	public bool isTurtled;
}
