/*
 * Puts a hero in charge of a turret. DoTrigger (grounded heroes only) or KoboTriggered sets
 * isUnderControl. Each frame while a player-controlled hero holds it in game, Update turns the
 * weapon from the vertical axis, forwards attack press, hold or release to TurretControl, and
 * applies the turret's camera offset to the hero's camera. An exit press, EndControl or a lost
 * hero all go through ResetControl, which frees the hero, resets the weapon and re-arms the
 * trigger.
 */
using UnityEngine;

public class TriggeredControlTurret : TriggeredObject
{
	private const bool kMoveHeroToTrigger = true;

	public TurretControl turretControl;

	private bool isUnderControl;

	public string sfx_turretAccess = "event:/prop/turret_access";

	public override void DoTrigger()
	{
		if (!currentHero.grounded)
		{
			Debug.LogWarning(name + ": " + currentHero.name + " can't trigger while jumping");
			return;
		}
		currentHero.StartControl(kMoveHeroToTrigger);
		base.DoTrigger();
		turretControl.SetCurrentHero(currentHero);
		isUnderControl = true;
		MusicManager.S.PlayShot(sfx_turretAccess, base.transform.position);
	}

	public override void KoboTriggered()
	{
		base.KoboTriggered();
		isUnderControl = true;
		MusicManager.S.PlayShot(sfx_turretAccess, base.transform.position);
	}

	private void ResetControl()
	{
		// Null check because Update also calls this when the hero has been lost while under
		// control.
		if (currentHero != null)
		{
			currentHero.StopControl();
			currentHero = null;
		}
		turretControl.WeaponReset();
		isUnderControl = false;
		ResetTrigger();
	}

	public override void EndControl()
	{
		ResetControl();
	}

	public override void ReControl()
	{
		base.ReControl();
		turretControl.CancelFire();
	}

	public void TurretMove(int toward)
	{
		turretControl.AddWeaponAngle(toward);
	}

	public float GetAutoFireRate()
	{
		return turretControl.turret.fireRate;
	}

	protected override void Update()
	{
		// A controlled turret with no hero could never receive input, so control is dropped
		// instead of staying set.
		if (isUnderControl && currentHero == null)
		{
			GUIDebugMenuManager.LogColor("red", name + " Update: isUnderControl, but currentHero null");
			ResetControl();
		}
		else
		{
			InputManager s = InputManager.S;
			if (!isUnderControl || !currentHero.IsControlledByPlayer() || GameManager.S.currentGameStatus != GameStatuses.IN_GAME)
			{
				return;
			}
			int playerIndex = currentHero.playerIndex;
			if (s.GetButtonDown(s.triggerExitAction, currentHero.playerIndex) || s.GetButtonDown(s.triggerExitActionAlt, playerIndex))
			{
				// Delayed one frame; the return skips aiming, firing and camera offset for this
				// frame.
				GameManager.S.DelayOneFrame(ResetControl);
				return;
			}
			Vector2 playerAxis = s.GetPlayerAxis(playerIndex);
			float y = playerAxis.y;
			// Dead zone: only vertical input of at least half travel turns the turret, one step
			// per frame in its sign's direction. For example, y = -0.7 gives TurretMove(-1), while
			// y = 0.3 does nothing.
			if (Mathf.Abs(y) >= 0.5f)
			{
				TurretMove((int)Mathf.Sign(y));
			}
			// The else-if chain sends at most one attack event per frame: press wins over hold,
			// and hold wins over release.
			if (s.GetButtonDown(InputActionID.Attack, playerIndex))
			{
				turretControl.OnAttackInputDown();
			}
			else if (s.GetButton(InputActionID.Attack, playerIndex))
			{
				turretControl.OnAttackInputHold();
			}
			else if (s.GetButtonUp(InputActionID.Attack, playerIndex))
			{
				turretControl.OnAttackInputUp();
			}
			// Applied every controlled frame, so the camera keeps following the turret's current
			// offset.
			Vector2 cameraOffset = turretControl.GetCameraOffset();
			CameraMain focusCamera = currentHero.focusCamera;
			focusCamera.SetTemporaryOffsetX(cameraOffset.x);
			focusCamera.SetTemporaryOffsetY(cameraOffset.y);
		}
	}
}
