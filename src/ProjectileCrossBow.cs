/*
 * Deprecated projectile that overwrites prevPosition with its current position on every frame.
 */
using UnityEngine;

[System.Obsolete("Do not use")]
public class ProjectileCrossBow : Projectile {

	public Vector3 prevPosition;

	public float minSpeed = 1f;
	public float maxSpeed = 200f;

	protected override void Awake() {
		base.Awake();
		prevPosition = transform.position;
	}
	
	// Update is called once per frame
	protected void Update () {
		prevPosition = transform.position;
	}
}
