/*
 * Homing rocket whose ViewField supplies its first target, or SetTarget sets it directly. Once a
 * target exists the view field is switched off, and each frame the heading turns toward the target
 * by at most maxRotationSpeed degrees per second, with the transform and vectorSpeed rotated
 * together.
 */
using UnityEngine;

public class ProjectileRocket_Enemy : Projectile {

	public ViewField viewField;
	private Transform targetEnemy;
	public float maxRotationSpeed = 60f;

	protected override void Awake() {
		base.Awake();

		if (viewField == null) {
			viewField = GetComponentInChildren<ViewField>();
		}
		viewField.SeeTargetInEvent += SeeTargetIn;
	}

	public void SetTarget(Transform target) {
		targetEnemy = target;
	}

	protected void Update() {
		if (targetEnemy != null) {
			viewField.gameObject.SetActive(false);
			TweakDirection();
		}
	}

	private void TweakDirection() {
		Vector3 targetVector = targetEnemy.position - transform.position;

		float angle = -DirectionUtil.GetSignedAngle(targetVector.normalized, vectorSpeed.normalized);
		// Wraps into -180..180 so it turns the short way: 270 becomes -90.
		if (angle > 180f)
			angle -= 360;
		else if (angle < -180f)
			angle += 360;
		
		float rotationAmount = maxRotationSpeed * Time.deltaTime;
		angle = Mathf.Clamp(angle, -rotationAmount, rotationAmount);

		transform.Rotate(Vector3.forward, angle);
		
		vectorSpeed = Quaternion.Euler(0, 0, angle) * vectorSpeed;
		_rigidbody.velocity = vectorSpeed;
	}

	protected void SeeTargetIn(GameObject target) {
		if (targetEnemy == null) {
			SetTarget(target.transform);
		}
	}
}
