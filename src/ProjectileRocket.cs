/*
 * Homing rocket that turns toward an enemy seen by its view field, at up to maxRotationSpeed
 * degrees per second. Enemies enter and leave targetList through the IViewField callbacks.
 * CheckTarget runs on a repeating timer to choose a target and cancels itself after scanning a
 * non-empty list. Movement is a local-space Translate of vectorSpeed each frame, so rotating the
 * transform turns the flight path.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileRocket : Projectile, IViewField {

	protected Transform targetEnemy;
	public List<Enemy> targetList = new List<Enemy>();

	protected float maxRotationSpeed = 60f;
	
	protected void Update() {
		if (targetEnemy != null) {
			TweakDirection();
		} else {
			// Polling restarts whenever there is no target, such as after the target is destroyed.
			if (!IsInvoking("CheckTarget")) {
				InvokeRepeating("CheckTarget", 0.2f, 0.2f);
			}
		}
		transform.Translate(vectorSpeed * Time.deltaTime);
	}
	
	public override void SetBullet(Directions fireToward, float fireAngle, float projectileSpeed) {
		
		toward = fireToward;
		bulletAngle = fireAngle;
		speed = projectileSpeed;
		
		// Speed is purely horizontal in local space; the angle lives in the transform rotation.
		vectorSpeed = new Vector2(projectileSpeed * (int)toward, 0f);
		if (fireToward == Directions.RIGHT) {
			Vector3 scaler = transform.localScale;
			scaler.x = Mathf.Abs(scaler.x);
			transform.localScale = scaler;
			transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, fireAngle));
		} else if (fireToward == Directions.LEFT) {
			Vector3 scaler = transform.localScale;
			scaler.x = -Mathf.Abs(scaler.x);
			transform.localScale = scaler;
			transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -fireAngle));
		}
		
		Invoke("StartParticle", 0.1f);
		
		InvokeRepeating("CheckTarget", 0.2f, 0.5f);
	}
	
	private void TweakDirection() {
		// Local velocity rotated into world space gives the current heading.
		Vector3 myVector = transform.rotation * vectorSpeed;
		Vector3 targetVector = targetEnemy.position - transform.position;
		
		float angle = Vector3.Angle(myVector, targetVector);
		float rotationAmount = maxRotationSpeed * Time.deltaTime;
		// The turn is capped each frame: at 60 degrees per second and 30 fps it is at most 2
		// degrees. The z sign of the cross product picks counterclockwise or clockwise.
		if (angle > rotationAmount) {
			angle = rotationAmount;
		}
		Vector3 cross = Vector3.Cross(myVector, targetVector);
		
		Vector3 relativeCross = Vector3.forward;
		if (cross.z < 0f) {
			relativeCross = Vector3.back;
		}
		transform.Rotate(relativeCross, angle);
	}

	public void SeeTargetIn(int viewFieldNum, GameObject target) {
		if (target.layer == Layers.Enemy) {
			var enemy = Destructible.TryGetDestructible(target) as DestructibleEnemy;
			if (enemy != null) {
				Enemy enemyScript = enemy.GetEnemyScript();
				if (!targetList.Contains(enemyScript)) {
					targetList.Add(enemyScript);
				}
			}
		}
	}

	public void SeeTargetOut(int viewFieldNum, GameObject target) {
		if (target.layer == Layers.Enemy) {
			var enemy = Destructible.TryGetDestructible(target) as DestructibleEnemy;
			if (enemy != null) {
				Enemy enemyScript = enemy.GetEnemyScript();
				if (targetList.Contains(enemyScript)) {
					targetList.Remove(enemyScript);
					if (enemyScript == targetEnemy) {
						// Polling restarts, but targetEnemy stays as is until CheckTarget picks
						// another.
						InvokeRepeating("CheckTarget", 0.2f, 0.5f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the nearest non-null enemy, except that after a flying enemy becomes the pick, ground
	/// enemies later in the list are skipped. Example: flying at 5 then ground at 3 keeps the
	/// flying one, while ground at 3 then flying at 5 keeps the ground one.
	/// </summary>
	private void CheckTarget() {
		if (targetList.Count == 0) {
			return;
		}

		float minDist = float.PositiveInfinity;
		bool foundFlyingTarget = false;
		foreach (Enemy enemy in targetList) {
			if (enemy == null) {
				continue;
			}
			if (foundFlyingTarget && !enemy.isFlying) {
				continue;
			}
			
			float dist = Vector3.Distance(transform.position, enemy.transform.position);
			if (dist < minDist) {
				minDist = dist;
				if (enemy.isFlying) {
					foundFlyingTarget = true;
				}
				targetEnemy = enemy.transform;
			}
		}
		CancelInvoke("CheckTarget");
	}

	public override void DestroyProjectile() {
		// Plays the impact effect where the rocket is destroyed, before the fade-out.
		PoolManager.S.TryPlayPooledEffect(collisionParticle, transform.position, -1f);
		base.DestroyProjectile();
	}
}
