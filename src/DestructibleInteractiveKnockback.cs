/*
 * A destructible with a Rigidbody2D that is thrown by replacing its velocity: upward on Start, and
 * sideways, away from the attacker, on each accepted hit. It filters hits by weapon and element
 * inline. It manages a repeating fire effect that wind cancels. It applies damage itself by
 * recording the hit time, subtracting HP, playing a hit effect and then calling CheckDie. On Start
 * it also sets isMovementOverride on any Enemy component of the same object.
 */
using UnityEngine;
using System.Collections;

public class DestructibleInteractiveKnockback : DestructibleHealth, IInteractive {

    [HideInInspector] public DamageElements immuneElement;

    [HideInInspector] public WeaponTypes vulnerableWeapon;
    [HideInInspector] public DamageElements vulnerableElement;
    public bool isInteractiveTrigger = false;
    public bool dointeractiveatStart = false;
    protected bool isBeenInteractive = false;
    /// <summary>
    /// x is multiplied by the direction sign; y is used as is.
    /// </summary>
    public Vector2 knockBackForce = new Vector2(3, 3);
    public Vector2 startForce = new Vector2(0, 10);

    protected IEnumerator fireDamageCoroutine;
    protected float fireEndTime = 0f;
    protected GameObject fireParticle;

    public float shakePeriod = 0.10f;
    public bool shakeSprite;

    public MultiSpritePartSet spritePartSet;
    private bool isWithBuildingParts;
    public SpriteRenderer[] buildingParts;
    public BuildingPart[] partSets;

    public bool oneDamageMode;
    protected Rigidbody2D rigidBody2D;

    protected bool canActive = true;

    /// <summary>
    /// The rigidbody is fetched in Awake so that Start can already call DefensiveKnockBack.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        rigidBody2D = GetComponent<Rigidbody2D>();
    }
    protected override void Start()
    {
        base.Start();

        if (spritePartSet == null && buildingParts.Length > 0 && partSets.Length > 0)
        {
            spritePartSet = gameObject.AddComponent<MultiSpritePartSet>();
            spritePartSet.InitFromBuildingParts(buildingParts, partSets);
        }

        isWithBuildingParts = spritePartSet != null;

        // With the default (0,10) the velocity becomes (0,10), and the direction has no effect
        // because x is 0.
        DefensiveKnockBack(startForce, 1);

        Enemy temp = GetComponent<Enemy>();

        if (temp != null)
        {
            temp.isMovementOverride = true;
        }
    }

    public void OnCollision2D(Collision col)
    {
        print("collision by " + col.gameObject.name);
        DefensiveKnockBack(startForce, 1);
    }

    public override void GotTriggerin(DestructibleDamage collisionDestruct)
    {
        if (isBeenInteractive || NotEnoughTimeSinceLastDamage())
        {
            return;
        }

        // The weapon is rejected only when vulnerableWeapon is a specific set that shares no flag
        // with the attacker's weapon.
        if (vulnerableWeapon != WeaponTypes.NONE && vulnerableWeapon != WeaponTypes.ALL && (vulnerableWeapon & collisionDestruct.weaponType) == WeaponTypes.NONE)
        {
            canActive = false;
        }

        if (vulnerableElement != DamageElements.NONE && !collisionDestruct.MatchesDamageElement(vulnerableElement))
        {
            canActive = false;
        }

        if (canActive)
        {
            if (collisionDestruct.CanApplyDamageElement(immuneElement))
            {
                CheckAttackSet(collisionDestruct.GetDamageElement());
            }

            if (health.currHP > 0)
            {
                // An attacker at or to the right pushes left: with force (3,3) the velocity
                // becomes (-3,3).
                if (collisionDestruct.transform.position.x >= transform.position.x)
                {
                    DefensiveKnockBack(knockBackForce, -1);
                }
                else
                {
                    DefensiveKnockBack(knockBackForce, 1);
                }

                collisionDestruct.InteractEnvironmentObject();
                TakeDamage(collisionDestruct.GetDamage());

                if (!isBeenInteractive & dointeractiveatStart)
                {
                    DoInteractive();
                }
            }
            else if (isInteractiveTrigger)
            {
                collisionDestruct.InteractEnvironmentObject();
                DoInteractive();
            }
        }

        canActive = true; // Reset this field back to initial state
    }

    protected IEnumerator RoutineAttackEffect(int damage, float frequency)
    {
        while (Time.time < fireEndTime)
        {
            TakeDamage(damage);
            yield return new WaitForSeconds(frequency);
        }

        fireEndTime = 0f;
        Destroy(fireParticle);
    }

    protected void CheckAttackSet(DamageElements newDamageElement)
    {
        if (MatchesDamageElement(newDamageElement, DamageElements.FIRE))
        {
            FireStatusEffect fireParams = Singleton<DamageManager>.Instance.fireEffectParams;
            // A repeat fire hit only extends the end time.
            if (fireEndTime != 0f)
            {
                fireEndTime = Time.time + fireParams.duration;
            }
            else
            {
                fireEndTime = Time.time + fireParams.duration;
                if (fireParams.targetFxPrefab != null)
                {
                    fireParticle = Instantiate(fireParams.targetFxPrefab, transform.position, Quaternion.identity) as GameObject;
                    fireParticle.SetActive(true);
                    fireParticle.transform.parent = transform;
                }
                fireDamageCoroutine = RoutineAttackEffect(fireParams.damage, fireParams.damageFrequency);
                StartCoroutine(fireDamageCoroutine);
            }

            MusicManager.S.PlayShot(fireParams.impactSFX);
        }

        // The fireEndTime check limits this to objects that are burning, so StopCoroutine gets a
        // running coroutine.
        if (MatchesDamageElement(newDamageElement, DamageElements.WIND) && fireEndTime != 0f)
        {
            StopCoroutine(fireDamageCoroutine);
            fireEndTime = 0f;
            Destroy(fireParticle);
        }

    }

    public override void TakeDamage(int damage)
	{
		if (damage > 0)
		{
			_lastDamageTime = Time.time;

			if (oneDamageMode) { damage = 1; }
			// Unlike DestructibleInteractive, the damage is not clamped to the current HP here.
			health.AddHP(-damage);
			PlayHitEffect(5f);
			if (entitySprite != null)
			{
				if (flashDamageColor)
				{
					FlashColor(damageColor);
				}
				if (shakeSprite)
				{
					StartCoroutine(SpriteShake());
				}
			}
		}
		
		// CheckDie and the sprite update run even when no damage was dealt.
		CheckDie();
		if (isWithBuildingParts)
		{
            spritePartSet.UpdatePartSprites(health.GetHealthPercent());
        }
    }

    /// <summary>
    /// Overwrites the current velocity instead of adding to it.
    /// </summary>
    public void DefensiveKnockBack(Vector2 force, int toward)
    {
        Vector2 currentForce = new Vector2(force.x * toward, force.y);
        rigidBody2D.velocity = currentForce;
    }

    protected virtual void DoInteractive()
    {
        isBeenInteractive = true;
    }

    IEnumerator SpriteShake()
    {
        float shakeCounter = 0.0f;
        while (shakeCounter < shakePeriod)
        {
            entitySprite.transform.localPosition = (Vector3)Random.insideUnitCircle * 0.10f;
            shakeCounter += Time.deltaTime;
            yield return null;
        }
        // Resets to Vector3.zero, not to the sprite's earlier local position.
        entitySprite.transform.localPosition = Vector3.zero;
    }
}
