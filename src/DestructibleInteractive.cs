/*
 * A health-based destructible that filters hits by weapon and element, applies damage, can burn,
 * and swaps building-part sprites as its health drops. GotTriggerin is the entry point. It ignores
 * hits during the damage cooldown or after interaction and checks IsDamageableBy. It lets fire or
 * wind change the burning state through CheckAttackSet, then either deals damage or, at zero HP,
 * calls DoInteractive. Burning is a coroutine that deals damage at a fixed interval until
 * fireEndTime. A repeat fire hit extends that time, while wind or RemoveFire clears it.
 */
using UnityEngine;
using System.Collections;

public class DestructibleInteractive : DestructibleHealth, IInteractive {

    public DamageElements immuneElement;

    public WeaponTypes vulnerableWeapon;
    public DamageElements vulnerableElement;
    public bool isInteractiveTrigger = false;
    public bool dointeractiveatStart = false;
    protected bool isBeenInteractive = false;

    protected IEnumerator fireDamageCoroutine;
	protected float fireEndTime = 0f;
    protected GameObject fireParticle;

	public float shakePeriod = 0.10f;
	public bool shakeSprite;

	protected bool isWithBuildingParts = false;
	public MultiSpritePartSet spritePartSet;
	public SpriteRenderer[] buildingParts;
	public BuildingPart[] partSets;

    protected override void Start()
    {
		base.Start ();

        // The part set is built only when none is assigned and both arrays are non-empty.
        if (spritePartSet == null && buildingParts.Length > 0 && partSets.Length > 0)
        {
            spritePartSet = gameObject.AddComponent<MultiSpritePartSet>();
            spritePartSet.InitFromBuildingParts(buildingParts, partSets);
        }

        isWithBuildingParts = spritePartSet != null;
    }

	public bool oneDamageMode = false;

    protected bool canActive = true;

    /// <summary>
    /// The element requirement is checked first. For weapons, NONE or ALL accept any weapon;
    /// otherwise the weapon must share at least one flag with vulnerableWeapon.
    /// </summary>
    public bool IsDamageableBy(DestructibleDamage damage)
    {
        if (vulnerableElement != DamageElements.NONE && !damage.MatchesDamageElement(vulnerableElement))
        {
            return false;
        }

        if (vulnerableWeapon != WeaponTypes.NONE)
        {
            if (vulnerableWeapon == WeaponTypes.ALL)
            {
                return true;
            }

            if ((vulnerableWeapon & damage.weaponType) == WeaponTypes.NONE)
            {
                return false;
            }
        }

        return true;
    }

    public override void GotTriggerin(DestructibleDamage collisionDestruct)
    {
        if (isBeenInteractive || NotEnoughTimeSinceLastDamage())
        {
            return;
        }

        canActive = IsDamageableBy(collisionDestruct);

        if (canActive)
        {
            // The element's effect is applied only when CanApplyDamageElement allows it against
            // immuneElement.
            if (collisionDestruct.CanApplyDamageElement(immuneElement))
            {
                CheckAttackSet(collisionDestruct.GetDamageElement());
            }

            if (health.currHP > 0)
            {
                if (collisionDestruct.isInstantDeath)
                {
                    collisionDestruct.InteractEnvironmentObject();
					// oneDamageMode is switched off for the instant kill so maxHP isn't reduced to
					// 1, then restored.
					bool oldOneDamageMode = oneDamageMode;
					oneDamageMode = false;
                    TakeDamage(health.maxHP);
					oneDamageMode = oldOneDamageMode;
                }
                else
                {
                    collisionDestruct.InteractEnvironmentObject();
                    TakeDamage(collisionDestruct.GetDamage());
                }

                if (!isBeenInteractive && dointeractiveatStart)
                {
                    DoInteractive(collisionDestruct);
                }
            }
            else if (isInteractiveTrigger)
            {
                collisionDestruct.InteractEnvironmentObject();
                DoInteractive(collisionDestruct);
            }
        }

        canActive = true; // Reset this field back to initial state
    }

    protected IEnumerator RoutineAttackEffect(int damage, float frequency)
	{
		// Example: with a duration of 3 and a frequency of 1, it ticks about three times before
		// RemoveFire runs.
		while (Time.time < fireEndTime){
			TakeDamage(damage);
			yield return new WaitForSeconds(frequency);
		}
		RemoveFire ();
	}

    protected void CheckAttackSet(DamageElements newDamageElement)
    {
        if (MatchesDamageElement(newDamageElement, DamageElements.FIRE))
        {
            FireStatusEffect fireParams = Singleton<DamageManager>.Instance.fireEffectParams;
            // While already burning, a new fire hit only extends the end time and starts no second
            // coroutine or particle.
            if (fireEndTime > 0f)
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
                // The coroutine reference is kept so RemoveFire can stop it.
                fireDamageCoroutine = RoutineAttackEffect(fireParams.damage, fireParams.damageFrequency);
                StartCoroutine(fireDamageCoroutine);
            }

			MusicManager.S.PlayShot(fireParams.impactSFX);
        }

        if (MatchesDamageElement(newDamageElement, DamageElements.WIND))
        {
            RemoveFire();
        }
    }

	public void RemoveFire(){
		fireEndTime = 0f;
        if (fireParticle != null)
        {
            Destroy(fireParticle);
            fireParticle = null;
        }
        if (fireDamageCoroutine != null)
        {
            StopCoroutine(fireDamageCoroutine);
            fireDamageCoroutine = null;
        }
	}

    public override void TakeDamage(int damage)
	{
		if (damage > 0)
		{
			if (oneDamageMode) { damage = 1; }
			// Clamps the damage to the remaining HP, e.g. currHP 3 and a hit of 10 passes 3 to the
			// base.
			damage = Mathf.Min(damage, health.currHP);
			if (entitySprite != null)
			{
				if (flashDamageColor)
				{
					FlashColor(damageColor);
				}

				if (shakeSprite)
				{
					// A sprite on the root shakes in world space; a child sprite shakes in local
					// space.
					if (entitySprite.transform == transform)
					{
						StartCoroutine(ShakeRoot());
					}
					else
					{
						StartCoroutine(ShakeLocal(entitySprite.transform));
					}
				}
			}

            base.TakeDamage(damage);
        }

		// Sprites update even when the damage was zero or negative.
		if (isWithBuildingParts)
		{
			spritePartSet.UpdatePartSprites(health.GetHealthPercent());
		}
    }

    protected virtual void DoInteractive(DestructibleDamage damage)
    {
        isBeenInteractive = true;
    }

    private IEnumerator ShakeRoot()
	{
		Transform thisTransform = transform;
		Vector3 originalPos = thisTransform.position;
		float timeElapsed = 0f;
		
		while (timeElapsed < shakePeriod)
		{
			// Offsets stay within 0.1 units of the start position, which is restored at the end.
			thisTransform.position = originalPos + (Vector3)Random.insideUnitCircle * 0.10f;
			timeElapsed += Time.deltaTime;
			yield return null;
		}

		thisTransform.position = originalPos;
	}

	private IEnumerator ShakeLocal(Transform shakeTransform)
	{
		Vector3 originalPos = shakeTransform.localPosition;
		float timeElapsed = 0f;
		
		while (timeElapsed < shakePeriod)
		{
			shakeTransform.localPosition = originalPos + (Vector3)Random.insideUnitCircle * 0.10f;
			timeElapsed += Time.deltaTime;
			yield return null;
		}
		
		shakeTransform.localPosition = originalPos;
	}

	
}
