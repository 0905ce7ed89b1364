/*
 * Runs a flame sentry made of particles, a damage trigger sized to fireMaxRange, and a looping
 * FMOD sound. Time-based and in-range sentries cycle by themselves through InvokeRepeating.
 * Switch-driven sentries fire once enough switches are active and stop when the count drops. Fire
 * starts the FireFlame and Attack coroutines, which loop while isFire is true. FinishFire clears
 * isFire, stops both coroutines and the particles, and signals the sound to end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using FMOD.Studio;

// Fires flames at the player.
public class HazardSentryFlame : ActiveObject
{
	public MachineTypes machineType;

	public float fireStartTime = 1f;

	public float fireInterval = 3f;
	public float fireDuration = 5f;

	public ParticleSystem[] particles;

	public LayerMask whatIsGround;

	public float fireMaxRange = 10f;
	public float fireDamageIntarval;

	public BoxCollider fireCollider;
	public SpriteRenderer sentrySprite;
	public BoxCollider2D damageTrigger;

	protected RaycastHit2D rayHit;
	
	protected bool isFire;
	
	protected Vector2 fireDirection;
	
	[FMODUnity.EventRef] public string sfxFlameLoop;
	protected EventInstance _sfxFlameLoop;
	
	public bool isRotating;
	public Animator anim;

	void Start()
	{
		if(isRotating)
			sentrySprite.enabled = false;

		particles = transform.GetComponentsInChildren<ParticleSystem>();
		// Offset from the sentry to the flame collider. It is recalculated every frame while
		// firing on a rotating sentry.
		fireDirection = fireCollider.transform.position - transform.position;

		// Example: fireStartTime 1, fireInterval 3 and fireDuration 5 start bursts at 1, 9 and 17
		// seconds, each lasting 5 seconds.
		if(machineType == MachineTypes.TIME_BASED || machineType == MachineTypes.WHILE_IN_RANGE)
			InvokeRepeating("Fire", fireStartTime, fireInterval + fireDuration);
	}

	protected void OnDisable()
	{
		if(_sfxFlameLoop != null && MusicManager.S != null)
		{
			MusicManager.S.ReleaseEventInstance(_sfxFlameLoop);
			_sfxFlameLoop = null;
		}
	}

	public override void ActiveTrigger ()
	{
		currentTriggerSwitch++;

		if(currentTriggerSwitch >= switchNumber)
		{
			Fire();
		}
	}
	
	public override void DeactiveTrigger ()
	{
		if(currentTriggerSwitch > 0)
			currentTriggerSwitch--;
		
		// Any deactivation that leaves the count below switchNumber stops the flame.
		if(currentTriggerSwitch < switchNumber)
		{
			FinishFire();
		}
	}
	
	public void Fire()
	{
		anim.SetTrigger("FireOn");
		isFire = true;
		
		// Started by name so that FinishFire can stop them by the same names.
		StartCoroutine("FireFlame");
		StartCoroutine("Attack");
		
		// Switch-driven sentries get no timed stop and burn until DeactiveTrigger lowers the
		// count.
		if(machineType == MachineTypes.TIME_BASED || machineType == MachineTypes.WHILE_IN_RANGE)
			Invoke("FinishFire", fireDuration);

		if(!string.IsNullOrEmpty(sfxFlameLoop))
		{
			if(_sfxFlameLoop == null)
				_sfxFlameLoop = MusicManager.S.GetEventInstance(sfxFlameLoop);

			MusicManager.S.SetEventPosition(_sfxFlameLoop, transform.position);
			_sfxFlameLoop.setParameterValue("end", 0);
			_sfxFlameLoop.start();
		}
	}

	public void FinishFire()
	{
		anim.SetTrigger("FireOff");
		isFire = false;

		// A zero-delay Invoke, so the trigger is switched off on a later frame rather than here.
		Invoke("TurnOffDamage", 0f);
		
		foreach(ParticleSystem ps in particles)
		{
			ps.Stop();
		}
		
		StopCoroutine("FireFlame");
		StopCoroutine("Attack");

		if(_sfxFlameLoop != null)
			_sfxFlameLoop.setParameterValue("end", 1);
	}

	public void TurnOffDamage()
	{
		damageTrigger.enabled = false;
	}
	
	IEnumerator FireFlame()
	{
		foreach(ParticleSystem ps in particles)
		{
			ps.Play();
		}
		
		fireCollider.enabled = true;
		
		// The trigger is fireMaxRange long and 1 tall. Its offset of half the length makes it
		// start at the sentry and extend along local x.
		damageTrigger.size = new Vector2(fireMaxRange, 1);
		damageTrigger.offset = new Vector2(fireMaxRange / 2, 0);

		while(isFire)
		{
			if(isRotating)
				fireDirection = fireCollider.transform.position - transform.position;

			yield return null;
		}
	}
	
	IEnumerator Attack()
	{
		yield return new WaitForSeconds(0.5f);

		damageTrigger.enabled = true;

		// Pulses the trigger on for fireDamageIntarval seconds and then off for one frame, for as
		// long as the flame burns.
		while(isFire)
		{
			damageTrigger.enabled = true;

			yield return new WaitForSeconds(fireDamageIntarval);

			damageTrigger.enabled = false;
			yield return null;
		}
	}
}
