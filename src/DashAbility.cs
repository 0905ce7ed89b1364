/*
 * Gives the hero a timed dash on the sub-ability input. Dash pays or refills stamina, puts the
 * hero under a movement override and starts a coroutine on the hero that sets the rigidbody's
 * velocity every frame. The stored coroutine handle is the dashing state that IsActivated reports.
 * The dash ends after dashDuration plus the hero's responseTime, or early through CancelDash on a
 * ledge grab or up input. Both paths run FinishDash, which stamps the time the cooldown is
 * measured from.
 */
using UnityEngine;
using System.Collections;

public class DashAbility : BaseHeroAbility {
    public bool setWeaponFullCharge = false;
    public Vector2 dashVelocity = new Vector2(20, 7);
    public float invincibleTime = 0.5f;
    public float dashDuration = 0.2f;
    public float staminaCost = 0.6f;
    public float cooldownDuration = 0.5f;

    public bool reloadStamina = true;

    [FMODUnity.EventRef]
    public string sfxDash = "event:/char/clu/dashback";

    /// <summary>
    /// Marked NonSerialized, so these run-time values are not written into the asset.
    /// </summary>
    [System.NonSerialized]
    Coroutine _dashCoroutine;
    [System.NonSerialized]
    float _lastFinishDashTime;

    public override bool IsActivated {
        get { return IsDashing(); }
    }

    public override void Activate(Hero hero) {
        base.Activate(hero);
        hero.subAbilityInputDownEvent += OnSubAbilityInput;
        hero.GrabLedgeEvent += CancelDash;
        hero.UpInputPressedEvent += CancelDash;
    }

    public override void Deactivate() {
        _hero.subAbilityInputDownEvent -= OnSubAbilityInput;
        _hero.GrabLedgeEvent -= CancelDash;
        _hero.UpInputPressedEvent -= CancelDash;
        base.Deactivate();
    }

    bool IsDashing() {
        return _dashCoroutine != null;
    }

    void OnSubAbilityInput() {
        // Input is ignored mid-dash or during cooldown. The attack is cancelled before Dash runs,
        // so it is cancelled even when Dash then backs out for lack of stamina.
        if (IsDashing() || IsCoolingDown()) return;
        _hero.CancelAttack();
        Dash();
    }

    void Dash() {
        var staminaAbility = _hero.stamina;
        // With reloadStamina the cost is skipped and stamina is refilled to max. Otherwise a
        // positive cost must be affordable, or the dash aborts before any hero state changes.
        if (reloadStamina) {
            staminaAbility.IncreaseStamina(staminaAbility.maxStamina);
        } else if (staminaCost > 0) {
            if (staminaAbility.CheckStamina(staminaCost)) {
                staminaAbility.SpendStamina(staminaCost);
            } else {
                return;
            }
        }

        _hero.CheckResumeMovement();
        _hero.TryPopBubble();
        _hero.dashImage.StartGenerateSpriteRender();
        _hero.SetMovementOverride();
        // Non-kinematic so that physics applies the velocity the coroutine writes.
        _hero.rigidBody2D.isKinematic = false;
        MusicManager.S.PlayShot(sfxDash, _hero.transform.position);
        // This handle is what IsDashing checks and what CancelDash stops.
        _dashCoroutine = _hero.StartCoroutine(ResetDashMovement());
        _hero.AttackInvincible(invincibleTime, false);
        _hero.anim.SetTrigger("Dash");
        // Pass weapon draw state to animator
        var clu = _hero as HeroClu;
        if (clu != null) {
            _hero.anim.SetBool("IsWeaponDrawn", clu.keepWeaponDrawnAfterReload);
        }

        if (setWeaponFullCharge) {
            staminaAbility.SetFullCharge();
        }
    }

    void CancelDash() {
        if (_dashCoroutine != null) {
            _hero.StopCoroutine(_dashCoroutine);
            _dashCoroutine = null;
            _hero.stamina.ResetCharge();
            FinishDash();
        }
    }

    IEnumerator ResetDashMovement() {
        var dashDirection = (int)_hero.direction;
        // Only a backward dash (negative x) looks at the stick; holding a direction turns the hero
        // to face away from the stick, so pushing right gives dashDirection -1.
        if (dashVelocity.x < 0) {
            var xAxis = InputManager.S.GetPlayerAxis(_hero.playerIndex).x;
            if (Mathf.Abs(xAxis) > InputManager.S.heroInputThresholdX) {
                var stickDirection = -(int)Mathf.Sign(xAxis);
                if (stickDirection != dashDirection) {
                    _hero.Flip();
                    dashDirection = stickDirection;
                }
            }
        }

        var startTime = Time.time;
        // With the default (20, 7) and dashDirection d, the velocity is (20·d, 7); only x follows
        // the facing.
        var velocity = new Vector2(dashVelocity.x * dashDirection, dashVelocity.y);
        // Velocity is re-set every frame, at least once, overriding whatever physics changed it
        // to, until dashDuration has passed.
        do {
            _hero.rigidBody2D.velocity = velocity;
            yield return null;
        } while (Time.time - startTime < dashDuration);
        // After the burst the hero stays under the override for responseTime before movement
        // resumes.
        yield return new WaitForSeconds(_hero.responseTime);
        FinishDash();
        _dashCoroutine = null;
    }

    void FinishDash() {
        _lastFinishDashTime = Time.time;
        _hero.ResetMovementOverride();
        _hero.dashImage.StopGenerateSpriteRender();
        _hero.TryResumeMovement();
    }

    bool IsCoolingDown() {
        // Example: a dash finished at 10.0 with cooldownDuration 0.5; input at 10.3 is ignored
        // (0.3 < 0.5), and input at 10.6 dashes.
        var time = Time.time - _lastFinishDashTime;
        return time < cooldownDuration;
    }
}
