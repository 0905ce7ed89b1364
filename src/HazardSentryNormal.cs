/*
 * Spawns projectile copies from fireAnchor. The facing comes from the sign of the x scale and the
 * angle from the z rotation. A non-trap sentry fires on a repeating timer from enable, starting
 * after fireStartTime. A trap fires only once enough ActiveTrigger calls reach switchNumber.
 * Disabling the sentry cancels its timer. A rotating sentry hides its sprite and re-reads its
 * rotation before each shot.
 */
using UnityEngine;

// Fires a projectile at fixed interval
public class HazardSentryNormal : ActiveObject {
    public GameObject projectile;

    // To space out multiple sentries in a scene
    public float fireStartTime = 1;

    /// <summary>
    /// The interval between firing in second
    /// </summary>
    public float fireInterval;

    public Transform fireAnchor;
    public SpriteRenderer sentrySprite;

    public float bulletSpeed;
    public float bulletExistTime;

    protected Directions direction;
    protected float fireAngle;

    public bool isRotating;
    public bool isTrap;

    public GameObject fireParticleNormal;

    /// <summary>
    /// Offset from cannon direction
    /// </summary>
    public Vector2 fireParticleOffset = new Vector2(1.3f, 0);

    void Start() {
        // The facing is read once here, so flipping the scale later does not change the shot
        // direction.
        direction = transform.localScale.x < 0 ? Directions.LEFT : Directions.RIGHT;
        fireAngle = transform.eulerAngles.z;

        if (isRotating && sentrySprite != null) {
            sentrySprite.enabled = false;
        }

        if (fireAnchor == null) {
            fireAnchor = transform;
        }
    }

    void OnEnable() {
        if (!isTrap) {
            // Repeats every fireInterval seconds until OnDisable or DeactiveTrigger cancels it.
            InvokeRepeating("FireProjectile", fireStartTime, fireInterval);
        }
    }

    void OnDisable() {
        CancelInvoke("FireProjectile");
    }

    void FireProjectile() {
        if (isRotating) {
            fireAngle = transform.eulerAngles.z;
        }

        // Spawned with identity rotation; the direction and angle go to SetBullet rather than the
        // transform.
        var obj = Instantiate(projectile, fireAnchor.position, Quaternion.identity);

        var projectile2d = obj.GetComponent<Projectile>();
        projectile2d.SetBullet(direction, fireAngle, bulletSpeed);

        projectile2d.SetExistTime(bulletExistTime);

        AddProjectileFireParticle();
    }

    protected virtual void AddProjectileFireParticle() {
        if (fireParticleNormal != null) {
            // Example: offset (1.3, 0) with anchor localPosition.x 0.5 gives local (1.8, 0). The
            // particle is then parented to the anchor and set to that local position with unit
            // scale, so it follows the anchor's rotation.
            var localPos = (Vector3)fireParticleOffset;
            localPos.x += fireAnchor.localPosition.x;
            var particle = PoolManager.S.TryPlayPooledEffect(fireParticleNormal, localPos);
            var particleT = particle.transform;
            particleT.parent = fireAnchor;
            particleT.localPosition = localPos;
            particleT.localScale = Vector3.one;
        }
    }

    #region Active Object Overrides

    public override void ActiveTrigger() {
        ++currentTriggerSwitch;
        // Example: with switchNumber 2, the first trigger only counts and the second fires. Each
        // later trigger fires again and restarts the timer.
        if (currentTriggerSwitch >= switchNumber) {
            FireProjectile();
            // The immediate shot is followed by a single repeat one interval later, replacing any
            // earlier repeating invoke.
            CancelInvoke("FireProjectile");
            // This repeating invoke keeps firing every fireInterval until the count drops below
            // switchNumber or the object is disabled.
            InvokeRepeating("FireProjectile", fireInterval, fireInterval);
        }
    }

    public override void DeactiveTrigger() {
        // The count never goes below zero.
        if (currentTriggerSwitch > 0) {
            --currentTriggerSwitch;
        }
        // Fire stops once the count drops below switchNumber.
        if (currentTriggerSwitch < switchNumber) {
            CancelInvoke("FireProjectile");
        }
    }

    #endregion
}
