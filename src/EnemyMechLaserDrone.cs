/*
 * A ground drone that walks, stops to aim and fire a laser at targets in its front view field,
 * and, when walkToJumpTime is positive, periodically jumps and fires rockets. SeeFrontTargetIn
 * calls Attack, which shows the gun and aims. TurnonLaser switches the laser on and starts
 * CheckAttack. CheckAttack ends the shot after fireDuration, or once the view field empties, then
 * attacks again after delayBetweenAttacks if targets remain. The sight laser is switched the
 * opposite way to the main laser. JumpAndShootRockets counts walking time and triggers the jump
 * animation. Jump, Land, RocketAttack, FinishRocketAttack and HideLaserGun handle the rest of that
 * cycle.
 */
using UnityEngine;
using System.Collections;

public class EnemyMechLaserDrone : EnemyGround {

	protected const string kAnimParam_Walk = "Walk";
	protected const string kAnimParam_Grounded = "Grounded";
	protected const string kAnimTrigger_Jump = "Jump";
	protected const string kAnimTrigger_FinishAttack = "FinishAttack";

	public ActiveObject laserControl;
	public HazardSentryLaser laserControlSight;
	public SpriteRenderer laserGunSprite;
	[Tooltip("If > 0 then enemy will jump and shoot a rockets.")]
	public float walkToJumpTime;
	public float aimDuration = 0.4f;
	public float delayBetweenAttacks = 0.5f;

	public Transform[] rocketAnchor;
	public GameObject rocketPrefab;
	public float bulletSpeed;
	public float bulletExistTime;
	public Vector2 jumpVel;

	[Tooltip("If > 0 then enemy fires for a fixed duration, otherwise enemy fires until there are no targets in viewfield.")]
	public float fireDuration; 

	protected Transform laserGun;
	protected bool isWalking;
	protected float walkTimeCounter;
	protected GameObject bullet;
	protected Coroutine checkAttackCoroutine;

	protected override void Start () {
		base.Start (); 
		// Walking, and the jump loop when walkToJumpTime is positive, start only if the drone is
		// not already stopped.
		if (!isStopMovement) {
			anim.SetBool(kAnimParam_Walk, speedH>0);
			isWalking = true;
			if (walkToJumpTime>0)
			StartCoroutine(JumpAndShootRockets());
		}
		laserGun = laserGunSprite.transform;
		// The sight laser is shown while the drone is not firing.
		if(laserControlSight != null && laserControlSight.isActiveAndEnabled){ 
			laserControlSight.ActiveTrigger();
		}
	}

	protected override void Flip() {
		// The drone cannot turn while the gun is visible, which keeps the aim angle valid.
		if (laserGunSprite.enabled) {
			return;
		}

		base.Flip();
	}

	IEnumerator JumpAndShootRockets(){
		while(true) {
			if (isWalking) {
				walkTimeCounter += Time.deltaTime;
				// Time counts only while walking. Once due, the jump still waits until the drone
				// is grounded.
				if (walkTimeCounter >= walkToJumpTime && grounded) { //jump and attack
					walkTimeCounter = 0;
					StopMovement();
					anim.SetBool(kAnimParam_Walk, false);
					isWalking = false;
					PrepareJump();
				}
			}

			yield return null;
		}
	}

	protected override void Attack() {
		base.Attack();
		StopMovement(true, false);
		anim.SetBool(kAnimParam_Walk, false);
		isWalking = false;
		laserGunSprite.enabled = true;
		AimTarget(GetClosestTarget());
	}

	protected override void FinishAttack() {
		base.FinishAttack();
		anim.SetTrigger(kAnimTrigger_FinishAttack);

		if (aimDuration > 0) {
			LeanTween.rotate(laserGun.gameObject, Vector3.zero, aimDuration);
		} else {
			laserGun.localRotation = Quaternion.identity;
		}
	}
	
	public void HideLaserGun() {
		StartCoroutine(DoHideLaserGun());
	}

	protected IEnumerator DoHideLaserGun() {
		ResumeMovement();
		anim.SetBool(kAnimParam_Walk, speedH>0);
		isWalking = true;

		// The gun stays visible, and Flip stays blocked, until the animator's layer-0 state
		// changes from the one current at this call.
		int currStateHash = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
		yield return null;
		while (currStateHash == anim.GetCurrentAnimatorStateInfo(0).shortNameHash) {
			yield return null;
		}

		laserGunSprite.enabled = false;
	}

	protected IEnumerator CheckAttack() {
		if (fireDuration > 0) {
			yield return new WaitForSeconds(fireDuration);
		} else {
			// With fireDuration 0 or less, the drone re-aims every frame until no targets remain.
			while (frontViewField.targets.Count>0) {
				yield return null;
				AimTarget(GetClosestTarget ());
			}
		}
		laserControl.DeactiveTrigger();
		if(laserControlSight != null && laserControlSight.isActiveAndEnabled){ 
			laserControlSight.ActiveTrigger();
		}
		FinishAttack();
		yield return new WaitForSeconds(delayBetweenAttacks);
		if (frontViewField.targets.Count > 0) {
			Attack();
		}
		// The handle stays set through the pause, so SeeFrontTargetIn cannot start a second attack
		// meanwhile.
		checkAttackCoroutine = null;
	}

	public void TurnonLaser() {
		MusicManager.S.PlayShot(sfx_attack, this.transform.position);
		laserControl.ActiveTrigger();
		if(laserControlSight != null && laserControlSight.isActiveAndEnabled){ 
			laserControlSight.DeactiveTrigger();
		}
		checkAttackCoroutine = StartCoroutine(CheckAttack());
	}

	protected void AimTarget(GameObject target) {
		if (target == null) {
			return;
		}

		// Signed angle from the facing axis to the target, negative when the cross product's z is
		// negative. For example, dir (1,0,0) with offset (1,-1,0) gives -45.
		Vector3 vector = target.transform.position - laserGun.position;
		Vector3 dir = Vector3.right * (int)direction;  
		float _angle = Vector3.Angle (dir, vector);
		if (Vector3.Cross(dir, vector).z < 0) {
			_angle *= -1;
		}
		var newAngles = new Vector3 (0, 0, _angle);
		if (aimDuration > 0) {
			LeanTween.rotate (laserGun.gameObject, newAngles, aimDuration);
		} else {
			laserGun.transform.localRotation = Quaternion.Euler(newAngles);
		}
	}

	protected void PrepareJump(){
		anim.SetTrigger(kAnimTrigger_Jump);
		StopMovement();
	}

	protected void Jump(){
		isMovementOverride = true;
		// Horizontal jump speed is mirrored by facing. The movement override keeps normal walking
		// from replacing this velocity until Land.
		rigidBody2D.velocity = new Vector2(jumpVel.x * (int)direction, jumpVel.y);
		anim.SetBool(kAnimParam_Grounded, false);
	}

	public override void Land() {
		anim.SetBool(kAnimParam_Grounded, true);
		isMovementOverride = false;
	}

	public void RocketAttack() {
		// The rocket angle is 35, or its mirror 145 when facing left. One rocket is fired per
		// anchor, and bullet keeps only the last one.
		float angle1 = 35;
		if (direction == Directions.LEFT) {
			angle1 = 145;
		}

		for (int index = 0, max = rocketAnchor.Length; index < max; ++index) {
			bullet = Instantiate(rocketPrefab, rocketAnchor[index].position, Quaternion.identity) as GameObject;
			Projectile bulletScript = bullet.GetComponent<Projectile>();
			bulletScript.SetBullet(direction, angle1, bulletSpeed);
			bulletScript.SetExistTime(bulletExistTime);
		}
	}

	public void FinishRocketAttack(){
		anim.SetBool(kAnimParam_Walk, speedH>0);
		isWalking = true;
		ResumeMovement();
	}

	protected override void SeeFrontTargetIn(GameObject target) {
		if (!isAttacking && checkAttackCoroutine == null) {
			Attack();	
		}
	}

	public override void OffensiveKnockBack() {
		// Knockback is ignored while attacking or stopped.
		if (isAttacking || isStopMovement) {
			return;
		}
		base.OffensiveKnockBack();
	}
}
