/*
 * Continuous flame turret: TriggerWeapon switches the flame control on and starts an FMOD event,
 * and each HoldFire call while attacking spends staminaAttackCost. Fire switches the flame off and
 * sets the event's end parameter so the sound can finish.
 */
using UnityEngine;

[System.Obsolete("Use TurretControl + TurretFlameThrower instead")]
public class ControlTurretFlameThrower : ControlTurret
{
	public ActiveObject flameThrowerControl;
	protected FMOD.Studio.EventInstance fireSound;

	protected override void Start () {
		base.Start();
		// An empty event path leaves fireSound unset.
		if( sfx_fire != string.Empty )
			fireSound = FMODUnity.RuntimeManager.CreateInstance( sfx_fire );
	}

	public override void TriggerWeapon()
	{
		if( !tired )
		{
			base.TriggerWeapon();

			isAttack = true;
			
			flameThrowerControl.ActiveTrigger();
			if( fireSound != null )
			{
				// Resets end to 0 so a reused instance plays from its start phase again.
				fireSound.setParameterValue( "end", 0 );
				fireSound.setVolume( musicManager.sfxVolume );
				musicManager.SetEventPosition( fireSound, transform.position );
				fireSound.start();
			}
		}
	}
	
	public override void HoldFire()
	{
		if( isAttack )
		{
			if(!tired)
			{
				LeanTween.color( guiStaminaFill, staminaColor, 0 );
				LeanTween.color( guiStaminaBar, staminaColor, 0 );
			}
			if( CheckStamina( staminaAttackCost ) )
			{
				SpendStamina( staminaAttackCost );
			}
		}
	}
	
	public override void Fire()
	{
		flameThrowerControl.DeactiveTrigger();
		if( fireSound != null )
			fireSound.setParameterValue( "end", 1 );
		isAttack = false;
	}
	
	public override void WeaponReset()
	{
		base.WeaponReset();
		flameThrowerControl.DeactiveTrigger();
	}

	void OnDestroy()
	{
		if( fireSound != null )
		{
			// Stops without a fade-out and releases the instance so it does not outlive the
			// turret.
			fireSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			fireSound.release();
		}
	}
	
}
