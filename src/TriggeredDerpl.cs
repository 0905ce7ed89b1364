/*
 * Lets a hero ride and steer a Derpl. The trigger action mounts the hero on an anchor, and from
 * then on that player's input drives the Derpl each frame until the exit action dismounts.
 * Mounting turns off the hero's physics, foot and body collider and parents the hero to the
 * anchor; ResetDerpl undoes this and stops the Derpl. Input is read only during play and while the
 * current hero is under player control.
 */
using UnityEngine;

public class TriggeredDerpl : TriggeredObject {
  public DerplControl derpl;
  public Transform heroAnchor;

  bool isUnderControl;
  InputActionID exitAction;

  protected override void Start() {
    base.Start();

    exitAction = InputManager.S.triggerExitAction;
    if (exitAction == InputActionID.Jump) {
      exitAction = InputActionID.SubAbility; // using Jump would conflict with Derpl
      Debug.LogWarning(this + " can't have Jump as exitAction; reassigned to " + exitAction);
    }
  }

  public override void DoTrigger() {
    currentHero.StartControl(false);

    base.DoTrigger();
    derpl.ResumeMovement();

    // disable hero logic
    currentHero.rigidBody2D.simulated = false;
    currentHero.rigidBody2D.isKinematic = true;
    currentHero.rigidBody2D.velocity = Vector2.zero;
    currentHero.heroFoot.SetActive(false);
    currentHero.bodyCollider.enabled = false;
    // Parented without keeping world position, then snapped to the anchor's origin.
    currentHero.transform.SetParent(heroAnchor.transform, false);
    currentHero.transform.localPosition = Vector3.zero;

    if (currentHero.direction == Directions.LEFT) {
      currentHero.Flip();
    }

    isUnderControl = true;
    derpl.StartControl();
  }

  public override void EndControl() {
    base.EndControl();

    ResetDerpl();
  }

  public void ResetDerpl() {
    derpl.StopMovement();
    derpl.StopControl();

    // reset to player logic
    if (currentHero != null) {
      currentHero.heroFoot.SetActive(true);
      currentHero.rigidBody2D.isKinematic = false;
      currentHero.transform.SetParent(null, true);
      currentHero.bodyCollider.enabled = true;
      currentHero.rigidBody2D.simulated = true;
      // lockDirection takes the Derpl's facing, and the hero's own direction is read from the sign
      // of its x scale.
      lockDirection = derpl.direction;
      currentHero.direction = currentHero.transform.localScale.x < 0 ? Directions.LEFT : Directions.RIGHT;

      currentHero.StopControl();
    }

    isUnderControl = false;
    ResetTrigger();
  }

  protected override void Update() {
    if (GameManager.S.currentGameStatus != GameStatuses.IN_GAME) return;

    // Without a player-controlled hero, the Derpl is halted and input is ignored.
    if (currentHero == null || !currentHero.IsControlledByPlayer()) {
      if (!derpl.isStopMovement) {
        derpl.StopMovement();
      }
      return;
    }

    InputManager input = InputManager.S;
    int playerIndex = currentHero.playerIndex;

    // Before mounting, only the trigger action is checked.
    if (!isUnderControl) {
      if (input.GetButtonDown(input.triggerAction, playerIndex)) {
        DoTrigger();
      }
      return;
    }

    if (input.GetButtonDown(exitAction, playerIndex)) {
      // Dismounting runs one frame later through the game manager, and no other input is applied
      // this frame.
      GameManager.S.DelayOneFrame(ResetDerpl);
      return;
    }

    Vector2 axis = input.GetPlayerAxis(playerIndex);

    // A stopped Derpl is resumed before it gets this frame's stick axis.
    if (derpl.isStopMovement) {
      derpl.ResumeMovement();
    }
    derpl.UpdateInputAxis(axis, currentHero);

    if (input.GetButtonDown(InputActionID.Attack, playerIndex)) {
      derpl.Attack();
    }

    // Jump press and release are passed on separately. Jump never dismounts, because Start moved
    // exitAction off Jump.
    if (input.GetButtonDown(InputActionID.Jump, playerIndex)) {
      derpl.OnJumpInputDown();
    }
    else if (input.GetButtonUp(InputActionID.Jump, playerIndex)) {
      derpl.OnJumpInputUp();
    }
  }
}
