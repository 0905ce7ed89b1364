/*
 * Base for turret weapons that share a stamina meter, a charge mechanic and an on-screen bar. A
 * press goes to TriggerWeapon, which pays an attack cost and arms charging. While armed, each
 * HoldFire call turns elapsed time into curCharge, taking that time from stamina, and subclasses
 * override Fire to spend the charge. Spending from a full bar starts a recharge coroutine, and
 * dropping below the attack cost locks the weapon as tired until the bar is full again. A fade
 * coroutine hides the bar while it is idle, and all of these share curStamina, curCharge,
 * curFadeTime and the state flags.
 */
using UnityEngine;
using System.Collections;

[System.Obsolete("Use TurretControl instead")]
public class ControlTurret : MonoBehaviour
{
	protected MusicManager musicManager;
	
	public Vector2 fireParticleOffset = new Vector2(2,0);
	public Transform turretAimingPart;
	public Transform fireAnchor;
	protected float weaponAngle;
	public float rotateSpeed = 1.5f;
	public float maxAngle = 30;
	protected float curStamina = 2;
	public float maxStamina = 2;
	public float staminaRechargeTime = 3;
	public float staminaAttackCost;
	public float fullChargeTime;
	public float normalFireRate;
	public float autoFireRate;
	public float bulletSpeed;
	public float bulletExistTime;
	public GameObject ammoPrefab;
	protected GameObject bullet;
	protected Directions weaponDirection;
	protected bool canCharge;
	protected bool isAttack;
	protected bool isWithStaminaBar;
	public GameObject guiStaminaBar;
	public GameObject guiStaminaFill;
	/// <summary>
	/// Set when stamina falls below staminaAttackCost; while set, CheckStamina refuses every action
	/// and Charge stops, until StaminaRecharge refills the bar.
	/// </summary>
	protected bool tired;
	protected float maxFadeTime = 0.5f;
	/// <summary>
	/// Seconds counted by FadeoutStamina; other methods set it to zero to restart that countdown,
	/// or to maxFadeTime so the fade begins at once.
	/// </summary>
	public float curFadeTime;
	protected float curCharge;
	public bool charging;
	protected bool chargeComplete;
	public Color staminaColor;
	public Color chargeColor;
	public GameObject chargeParticle;
	public GameObject weaponChargeParticle;
	public bool fullChargeOnly;
	public GameObject fireParticleNormal;
	public bool moveReverse;
	public Animator anim;
	public string sfx_weaponInvalid = "event:/general/weapon_invalid";
	public string sfx_weaponReady = "event:/general/weapon_ready";
	public string sfx_fire;
	public string sfx_chargefire;

	protected virtual void Start ()
	{
		musicManager = MusicManager.S;

		curStamina = maxStamina;
		curFadeTime = maxFadeTime;
		// The countdown starts already at maxFadeTime, so the bar begins fading toward clear on
		// the first frame.
		StartCoroutine("FadeoutStamina");
		TriggeredObject damager = gameObject.GetComponentInChildren <TriggeredObject>();
		// Facing comes from the sign of the x scale, so a turret must be mirrored with a negative
		// x scale to shoot left. A scale of zero also counts as left.
		if( transform.localScale.x > 0 )
		{
			weaponDirection = Directions.RIGHT;
			damager.lockDirection = Directions.RIGHT;
		}
		else
		{
			weaponDirection = Directions.LEFT;
			damager.lockDirection = Directions.LEFT;
		}
	}

	
	/// <summary>
	/// Ignored while a shot is still in progress; otherwise it pays staminaAttackCost up front and
	/// arms charging, so HoldFire builds charge only after a paid press.
	/// </summary>
	public virtual void TriggerWeapon()
	{
		if( isAttack )
			return;
		if( !CheckStamina( staminaAttackCost ))
			return;

		SpendStamina( staminaAttackCost );
		canCharge = true;
	}

	public virtual void HoldFire()
	{
		if( canCharge ) 
			Charge();
	}

	public virtual void Charge()
	{
		if( weaponChargeParticle != null )
			weaponChargeParticle.SetActive( true );
		

		// Snap the bar back to staminaColor at the start of a charge, before the slow tween toward
		// chargeColor below takes over.
		if( !tired && curCharge <= 0 )
		{
			LeanTween.color( guiStaminaFill, staminaColor, 0.01f );
			LeanTween.color( guiStaminaBar, staminaColor, 0.01f );
		}

		if( curStamina > 0 && !tired && !chargeComplete )
		{
			charging = true;

			// Charge and stamina move one-for-one in seconds: with fullChargeTime 1, a full charge
			// takes one second and costs one stamina on top of the press cost.
			curCharge += Time.deltaTime;
			curCharge = Mathf.Min( fullChargeTime, curCharge );
			
			SpendStamina( Time.deltaTime );
			float staminaFillAmt = curStamina / maxStamina;
			Vector3 guiScale = guiStaminaFill.transform.localScale;
			guiScale.y = staminaFillAmt;
			guiStaminaFill.transform.localScale = guiScale;
			
			LeanTween.color( guiStaminaFill, chargeColor, fullChargeTime * 5 );
		}
		
		if( !chargeComplete && curCharge >= fullChargeTime )
		{
			ChargeComplete();
		}
	}

	/// <summary>
	/// Refills at maxStamina / staminaRechargeTime per second, except while charging, so maxStamina
	/// 2 and staminaRechargeTime 3 refill from empty in 3 seconds; it resizes the fill every frame
	/// and plays the ready sound once full.
	/// </summary>
	protected IEnumerator StaminaRecharge() 
	{
		while( curStamina < maxStamina )
		{
			if( !charging )
			{
				curStamina += Time.deltaTime * maxStamina / staminaRechargeTime;
				curStamina = Mathf.Min( maxStamina, curStamina );
			}
			float staminaFillAmt = curStamina / maxStamina;
			Vector3 guiScale = guiStaminaFill.transform.localScale;
			guiScale.y = staminaFillAmt;
			guiStaminaFill.transform.localScale = guiScale;

			// A tired bar stays red until it is completely full again.
			if( tired && staminaFillAmt >= 1 )
			{
				LeanTween.color( guiStaminaFill, staminaColor, 0.01f );
				LeanTween.color( guiStaminaBar, staminaColor, 0.01f );
			}
			curFadeTime = 0;
			if( curStamina >= maxStamina && !chargeComplete && curFadeTime < maxFadeTime + 1 ) 
			{
				tired = false;
				StartCoroutine("FadeoutStamina");
			}
			yield return null;
		}
		musicManager.PlayShot( sfx_weaponReady, transform.position );
	}

	protected IEnumerator FadeoutStamina()
	{
		while( curFadeTime <= maxFadeTime )
		{
			curFadeTime += Time.deltaTime;
			if( curFadeTime > maxFadeTime)
			{
				LeanTween.color( guiStaminaFill, Color.clear, 1.5f );
				LeanTween.color( guiStaminaBar, Color.clear, 1.5f );
			}
			yield return null;
		}
	}

	/// <summary>
	/// Only checks and never spends, and it plays the invalid sound whenever it refuses.
	/// </summary>
	protected bool CheckStamina( float requiredStamina )
	{
		if( curStamina < requiredStamina || tired )
		{
			musicManager.PlayShot(sfx_weaponInvalid);
			return false; // weapon cost too much for current hold, cannot go for weapon action
		}
		else
			return true; // enough stamina to hold weapon action
	}

	public void SpendStamina( float costStamina )
	{
		float stamina = curStamina;

		curStamina -= costStamina;
		curStamina = Mathf.Max( 0, curStamina );

		guiStaminaBar.SetActive( true );
		guiStaminaFill.SetActive( true );

		// Falling below the cost of one more attack counts as running out, not only reaching zero.
		if( curStamina < staminaAttackCost && !tired )
		{
			RunoutStamina();
		}

		// StaminaRecharge ends once the bar is full, so it is started again only when a spend
		// begins from a full bar.
		if( stamina >= maxStamina )
			StartCoroutine("StaminaRecharge");
	}

	protected virtual void RunoutStamina()
	{
		tired = true;
		canCharge = false;
		if( curCharge <= 0 )
			Fire();

		// Everything is zeroed and the bar turns red, and charging stays blocked until
		// StaminaRecharge clears tired.
		curStamina = 0;
		curCharge = 0;
		curFadeTime = 0;
		chargeComplete = false;
		charging = false;

		LeanTween.color( guiStaminaFill, Color.red, 0.5f );
		LeanTween.color( guiStaminaBar, Color.red, 0.5f );
	}

	/// <summary>
	/// Called by Charge once curCharge reaches fullChargeTime; after that, Charge stops draining
	/// stamina until ResetCharge clears chargeComplete.
	/// </summary>
	public void ChargeComplete()
	{
		LeanTween.color( guiStaminaFill, chargeColor, 0.2f );
		LeanTween.color( guiStaminaBar, chargeColor, 0.2f );

		chargeComplete = true;
		charging = false;

		chargeParticle.SetActive( true );
	}
	
	public virtual void ResetCharge()
	{
		if( curStamina >= maxStamina )
		{
			// With the countdown preset to maxFadeTime, the coroutine's first step, which runs
			// inside StartCoroutine, already starts fading a full bar.
			curFadeTime = maxFadeTime;
			StartCoroutine("FadeoutStamina");
		}
		curCharge = 0;
		curFadeTime = 0;

		canCharge = false;
		chargeParticle.SetActive( false );
		chargeComplete = false;
		charging = false;

		if( !tired )
		{
			LeanTween.color( guiStaminaBar, staminaColor, 0f );
			LeanTween.color( guiStaminaFill, staminaColor, 0f );
		}

	}
	
	public virtual void Fire() 
	{}

	/// <summary>
	/// Subclasses schedule this with Invoke after normalFireRate, and until it runs, isAttack
	/// blocks TriggerWeapon, which sets the firing cadence.
	/// </summary>
	public virtual void FinishFire()
	{
		isAttack = false;
		if( weaponChargeParticle != null )
			weaponChargeParticle.SetActive( false );
	}
	
	public virtual void WeaponReset()
	{
		FinishFire();
		ResetCharge();
	}
	
	public void AddWeaponAngle( int toward )
	{
		// move up
		if(!moveReverse)
		{
			// The limit is checked before stepping, so the angle can pass ±maxAngle by at most one
			// frame's step, while moving back toward the centre stays allowed.
			if( (weaponAngle >= maxAngle && toward >= 0) || (weaponAngle <= -maxAngle && toward <= 0 ) )
				return;
			weaponAngle += (toward * rotateSpeed * Time.deltaTime);
		}
		else // move up, but aim arm go down
		{
			// Mirror of the branch above: a positive toward lowers the angle, so the limits swap
			// sides.
			if( (weaponAngle >= maxAngle && toward <= 0) || (weaponAngle <= -maxAngle && toward >= 0 ) )
				return;
			weaponAngle -= (toward * rotateSpeed * Time.deltaTime);
		}
		if( turretAimingPart != null )
			turretAimingPart.localRotation = Quaternion.Euler(0,0,weaponAngle);
	}

	protected virtual void AddProjectileFireParticle()
	{
		if( fireParticleNormal != null)
		{
			GameObject fireParticle = Instantiate(fireParticleNormal,transform.position, Quaternion.identity);
			// Parented to fireAnchor so the flash follows the barrel, placed at fireParticleOffset
			// with the anchor's rotation and scale, and removed after 0.3 seconds.
			fireParticle.transform.parent = fireAnchor;
			fireParticle.transform.localPosition = fireParticleOffset;
			fireParticle.transform.localEulerAngles = Vector3.zero;
			fireParticle.transform.localScale = Vector3.one;
			Destroy( fireParticle, 0.3f );
		}

	}

}
