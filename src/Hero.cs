using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Hero : GameEntity, CutsceneCharacter
{
	protected override void Awake() { base.Awake(); }
	protected override void Start() { base.Start(); }
	public virtual void InitializeSkills() {}
	protected virtual void ClearSkills() {}
	public virtual void SetHeroSpriteOrder(int newOrder) {}
	public virtual void Aim() {}
	public virtual void FinishAim() {}
	public virtual void Charge() {}
	public virtual void ExecuteAction() {}
	public virtual void FinishAttack() {}
	public virtual void ApplyDamage(ImpactSet impactSet) {}
	protected virtual void Faint() {}
	protected virtual void StopAllActions(bool endTriggerObjectControl) {}
	public virtual void OnCutsceneStarted(bool endTriggerObjectControl) {}
	public virtual void GotToggleReset() {}
	public virtual bool CanAttack() { return true; }
	protected virtual bool CanPush() { return true; }
	protected virtual bool CanGrabLedge() { return true; }
	protected virtual bool CanOpenItemMenu() { return true; }
	protected virtual float GetDistanceToClosestNonEnemyTarget(Vector2 heroPosition) { return 0; }
	public virtual void OnCharacterSwitchInputDown(Directions switchDirection) {}
	public void SetSkin(AnimatorOverrideController skin) {}
	public void SetAnimation(string animationName, bool animBool = true) {}
	public void ResetAnimations() {}
	public void ResetAnimationsToStart() {}
	public void WalkTo(Transform target, System.Action onReachTargetCallback = null) {}
	public void FaceTarget(Transform target) {}
	public void FaceDirection(Directions direction) {}
}
