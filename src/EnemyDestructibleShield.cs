/*
 * Shield attached to a parent destructible. On Start it passes itself to the parent's
 * RedirectDamageToDestructible. On death it passes null there, raises ShieldDestroyedEvent and
 * destroys its root. CanRedirectDamage decides for each hit whether the damage came from the
 * shield's side, and a projectile that hits the shield deals no further damage.
 */
using UnityEngine;

public class EnemyDestructibleShield : DestructibleEnemy
{
	public event System.Action ShieldDestroyedEvent;

	public DestructibleEnemy parentDestructible;
	public Transform parentAnchor;
	public Transform damageTextAnchor;

	protected override void Start() {
		if (currentEnemy == null) {
			// Falls back to the Enemy on the parent's root, and is set before base.Start runs.
			currentEnemy = parentDestructible.rootTransform.GetComponent<Enemy>();
		}
		
		base.Start();

		// Damage effects use the collider's offset rather than the transform origin.
		damageEffectPositionOffset = GetComponent<Collider2D>().offset;
		parentDestructible.RedirectDamageToDestructible (this);

		if (parentAnchor == null) {
			parentAnchor = parentDestructible.transform;
		}
	}
	
	protected override void ShowDamageText() {
    	ShowDamageText(damageTextAnchor);
	}

	protected override void SpawnEquipmentColorDamageFx(EquipmentColor damageEquipColor, bool isMatch) {
    	SpawnEquipmentColorDamageFx(damageTextAnchor, damageEquipColor, isMatch);
	}

	public override void GotTriggerin(DestructibleDamage collisionDestruct)
	{
		base.GotTriggerin(collisionDestruct);

		var projShield = collisionDestruct.rootTransform.GetComponentInChildren<Projectile>();

		if (projShield != null) {
			// The shield takes a projectile's hit, which ends there: the shot deals no more damage.
			collisionDestruct.SetDamage(0);
		}
	}

	protected override void CheckDie()
	{
		if (health.currHP <= 0) {
			PlayDieEffect();
			if (ShieldDestroyedEvent != null) {
				ShieldDestroyedEvent();
			}

			parentDestructible.RedirectDamageToDestructible(null);

			StartCoroutine(DoDestroy(rootTransform));
		}
	}

	protected override void OnCollisionEnter2D(Collision2D collision) {
		if (currentEnemy != null) {
			currentEnemy.HitObject(collision);
		}

		// A solid collision is also treated as a trigger, so both kinds of contact take the same
		// damage path.
		OnTriggerEnter2D(collision.collider);
  	}

	  	// We register triggers manually instead of using messaging, so we can get multiple DestroyableTrigger.OnEnter calls
	protected override void OnTriggerEnter2D(Collider2D collider)
	{
		var health = Destructible.TryGetDestructible(collider.gameObject) as DestructibleHealth;
		
		if (health != null)
		{
			// The shield itself is passed as the damage source to the object it touched.
			health.GotTriggerin(this);
		}
	}

  public bool CanRedirectDamage(DestructibleDamage collisionDestruct) {
    // Instant-death damage is never redirected to the shield.
    if (collisionDestruct.isInstantDeath) {
      return false;
    }

    var collisionGO = collisionDestruct.gameObject;
    Vector2 shieldPos = (Vector2) transform.position;
    Vector2 parentPos = (Vector2) parentAnchor.transform.position;
    Vector2 toParent = parentPos - shieldPos;
    Vector2 collisionDirection;

    // The incoming direction comes from the wielding hero for a hero weapon and from the velocity
    // of a moving body. Otherwise it runs from the object's position toward the parent.
    var weapon = Destructible.TryGetComponent<HeroWeapon>(collisionGO);
    if (weapon != null && weapon.controlHero != null) {
      collisionDirection = parentPos - (Vector2) weapon.controlHero.transform.position;
    } else {
      var rb = Destructible.TryGetComponent<Rigidbody2D>(collisionGO);
      if (rb != null && rb.velocity.sqrMagnitude > 0) {
        collisionDirection = rb.velocity;
      } else {
        // If there's no force acting on object.
        collisionDirection = parentPos - (Vector2) collisionGO.transform.position;
      }
    }

    // Example: a shield at (0,0) and a parent at (1,0) give toParent (1,0). A shot with velocity
    // (5,0) points the same way, and one with (-5,0) points the opposite way.
    return DirectionUtil.IsFacingSameDirection(toParent, collisionDirection, 45f);
  }
}
