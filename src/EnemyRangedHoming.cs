/*
 * A ground enemy that fires a projectile left or right at the closest target while targets are in
 * view. SeeTargetIn adds the target and attacks if idle. Attack stops movement, spawns and
 * configures a bullet and a short-lived muzzle particle, and schedules backToNormal after fireRate
 * seconds. backToNormal re-enables movement and calls CheckAttack, which fires again if any target
 * remains.
 */
using UnityEngine;

public class EnemyRangedHoming : EnemyGround, IViewField {

	public float bulletSpeed;
	public float bulletExistTime;
	public float fireRate = 1.0f;
	protected GameObject bullet;
	public GameObject ammoPrefab;
	public Transform fireAnchor;
	public GameObject fireParticleNormal;

    //Use this for initialization
    protected override void Start() {
		base.Start();
	}

	protected override void Update() {
		base.Update();
    }

	protected override void Attack() {

		if (isAttacking) {
			return;
		}

		isAttacking = true;
		isStopMovement = true;
        // The bullet fires right by default, left only when a target is to the left, and also
        // right when no target exists.
        Directions fireDirection = Directions.RIGHT;
        GameObject target = GetClosestTarget();
        if (target != null)
        {
            if(transform.position.x>target.transform.position.x)
                fireDirection = Directions.LEFT;
        }
		// bullet holds only the latest spawned projectile.
		bullet = Instantiate(ammoPrefab, fireAnchor.position, Quaternion.identity);
		var Proj = bullet.GetComponent<Projectile>();
        Debug.Log(fireDirection);
        Proj.SetBullet(fireDirection, 10, bulletSpeed);
        Proj.SetExistTime(bulletExistTime);
        AddProjectileFireParticle ();
        Invoke("backToNormal", fireRate);
    }

    protected void AddProjectileFireParticle() {
        if (fireParticleNormal != null) {
            GameObject smoke = GameObject.Instantiate(fireParticleNormal, fireAnchor.position, Quaternion.identity);
            // The smoke sits 0.8 units left of the anchor with z set to 0, matches the anchor's
            // scale, and is destroyed after 0.3 seconds.
            Vector3 newPosition = new Vector3(fireAnchor.position.x - 0.8f, fireAnchor.position.y, 0.0f);
            smoke.transform.position = newPosition;
            smoke.transform.localScale = fireAnchor.transform.localScale;
            Destroy(smoke, 0.3f);
        }

    }

    protected void CheckAttack() {
		// With no targets left, movement is allowed again and firing stops until SeeTargetIn.
		if (targets.Count != 0) {
			this.CancelInvoke("CheckAttack");
			Attack();
		} else {
			isStopMovement = false;
		}
	}

	protected void backToNormal() {
        isAttacking = false;
        isStopMovement = false;
        CheckAttack();
    }

    public void SeeTargetIn(int viewFieldNum, GameObject target) {
        TryAddTarget(target);
        // A target seen during the fireRate wait is only added; the scheduled backToNormal fires
        // at it.
        if(!isAttacking) {
            Attack();
        }
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target) {
        TryRemoveTarget(target);
    }
};
