/*
 * Bullet that travels on the base velocity while a child transform swings along local up as a sine
 * wave, so the visible part weaves. The child's collisions are relayed to this object's collision
 * handling.
 */
using UnityEngine;

public class ProjectileSpiral : Projectile {

	public Transform animTransform;
	public CollisionRelay animRelay;

	protected float _timeElapsed;
	protected float _timeOffset;
	public float spiralAmplitude = 1f;
	public float spiralFrequency = 1f;

	protected void Start() {
		animRelay.collisionEnterEvent += OnCollisionEnter2D;
	}

	public override void SetBullet(Directions fireToward, float fireAngle, float projectileSpeed, bool rotateBullet) {
		base.SetBullet(fireToward, fireAngle, projectileSpeed, rotateBullet);
		_timeElapsed = 0f;
	}

	public void SetTimeOffset(float timeOffset) {
		_timeOffset = timeOffset;
	}
	
	private void Update() {
		_timeElapsed += Time.deltaTime;
		float t = _timeElapsed + _timeOffset;
		// Example: amplitude 1 and frequency 1 give an offset of sin(t), peaking at 1 near t ≈
		// 1.57 s; _timeOffset shifts the phase.
		animTransform.localPosition = Vector3.up * spiralAmplitude * Mathf.Sin(t * spiralFrequency);
	}
}
