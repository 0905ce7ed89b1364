/*
 * Turns attack input (press, hold, release) into turret shots that draw on a stamina bar, with
 * four fire modes that differ in when stamina is spent and when Fire is called. SpendStamina
 * starts the StaminaRecharge coroutine when it spends from a full bar. It calls RunoutStamina,
 * which overheats the weapon, once stamina drops below the per-attack cost, and CheckStamina then
 * refuses attacks until the bar refills. Holding input runs Charge, which builds curCharge; Fire
 * turns that into bullet speed and lifetime multipliers. isAttacking blocks new shots until
 * FinishFire runs, either after the fire-rate delay or through CancelFire.
 */
using UnityEngine;
using System.Collections;

public class TurretControl : MonoBehaviour {
  public Turret turret;
  public FireMode fireMode;
  /// <summary>
  /// SingleShot fires on release after charging during hold. Continuous fires on each hold frame
  /// once the previous shot has finished. ActiveObject fires on press and is cancelled on release.
  /// LaserShot fires on press and ignores hold.
  /// </summary>
  public enum FireMode {
    SingleShot,
    Continuous,
    ActiveObject, //hold fire to keep shooting until run out of stamina or release fire
    LaserShot //special charged shot released all at once
  }
  public float playerFireRate = 0.1f;

  public Transform turretAimingPart;

  public float rotateSpeed = 45f;
  public float maxAngle = 30f;

  public float maxStamina = 2f;
  public float staminaAttackCost;//cost per single use
  public float staminaRechargeTime = 3f;
  public float fullChargeTime; //time to full charge
  public float fullChargeSpeedMultiplier = 1f;
  public float fullChargeLifetimeMultiplier = 1f;
  public float cameraOffset = 10f;

  public ProgressBar staminaBar;
  public Color staminaColor;
  public Color chargeColor;
  public GameObject chargeParticle;
  public GameObject weaponChargeParticle;

  public bool fullChargeOnly = false;

  public bool isCameraShakeEnabled = true;
  [Tooltip("If true, use this component's shakeParams, else use the default values set in CameraManager")]
  public bool overrideDefaultShakeParams = false;
  public CameraShakeParams shakeParams;

  public string sfx_weaponInvalid = "event:/general/weapon_invalid";
  public string sfx_weaponReady = "event:/general/weapon_ready";

  protected Coroutine _fadeCoroutine;
  protected float weaponAngle = 0f;
  protected float curStamina = 2f;
  /// <summary>
  /// curFadeTime counts seconds since the last stamina activity, and FadeoutStamina hides the bar
  /// once it passes maxFadeTime.
  /// </summary>
  protected float maxFadeTime = 0.5f;
  protected float curFadeTime;
  protected float curCharge; //cumulative charge amount during Charge

  protected bool isInputDown;
  protected bool isAttacking;
  protected bool isOverheated = false;

  protected bool charging = false;
  protected bool chargeComplete = false;

  protected Hero _currentHero;

  protected virtual void Start() {
    this.curStamina = this.maxStamina;
    this.curFadeTime = this.maxFadeTime;
    this._fadeCoroutine = StartCoroutine(this.FadeoutStamina());
    //make sure the TurretControl has the correct FireMode
    if (this.turret is TurretLaser && this.fireMode != FireMode.LaserShot) {
      this.fireMode = FireMode.LaserShot;
      Debug.LogWarning(this.name + ": setting fireMode to " + this.fireMode);
    }
    if (this.fireMode == FireMode.LaserShot && this.staminaAttackCost != this.maxStamina) {
      this.staminaAttackCost = this.maxStamina;
      Debug.LogWarning(this.name + ": staminaAttackCost must equal maxStamina, " + this.maxStamina + ", for fireMode " + this.fireMode);
    }
  }

  public void SetCurrentHero(Hero hero) {
    this._currentHero = hero;
  }

  /// <summary>
  /// A press is refused with the invalid sound while a shot is still active, while overheated, or
  /// when stamina is below the cost. isInputDown must be set before Fire, because Fire returns
  /// early without it.
  /// </summary>
  public virtual void OnAttackInputDown() {
    if (!this.isAttacking && this.CheckStamina(this.staminaAttackCost)) {
      this.isInputDown = true;
      if (this.fireMode == FireMode.ActiveObject) {
        this.SpendStamina(this.staminaAttackCost);
        this.Fire();
      } else if (this.fireMode == FireMode.LaserShot) {
        // Marking the charge complete keeps fullChargeOnly from blocking the laser shot.
        this.chargeComplete = true;
        this.Fire();
        //start firing for only a limited amount of time
        StartCoroutine(this.UpdateLaserFireStamina());
      }
    } else {
      MusicManager.S.PlayShot(sfx_weaponInvalid);
    }
  }

  public virtual void OnAttackInputHold() {
    if (!this.isInputDown || this.fireMode == FireMode.LaserShot) {
      return;
    }
    // Continuous is rate-limited only by isAttacking, which FinishFire clears after the fire-rate
    // delay.
    if (this.fireMode == FireMode.Continuous && !this.isAttacking) {
      if (!this.isOverheated) {
        this.staminaBar.SetColor(this.staminaColor);
      }
      if (this.CheckStamina(this.staminaAttackCost)) {
        this.SpendStamina(this.staminaAttackCost);
        this.Fire();
      }
    } else if (this.fireMode == FireMode.ActiveObject && this.isAttacking) {
      if (!this.isOverheated) {
        this.staminaBar.SetColor(this.staminaColor);
      }
      if (this.CheckStamina(this.staminaAttackCost)) {
        this.SpendStamina(this.staminaAttackCost);
      }
    } else if (this.fireMode != FireMode.Continuous) {
      this.Charge();
    }
  }

  public virtual void OnAttackInputUp() {
    if (!this.isInputDown) {
      return;
    }
    // SingleShot spends its cost and fires with whatever charge has built up; Fire then resets the
    // charge.
    if (this.fireMode == FireMode.SingleShot) {
      this.SpendStamina(this.staminaAttackCost);
      this.Fire();
    } else if (this.fireMode == FireMode.ActiveObject) {
      this.CancelFire();
    }
    this.isInputDown = false;
  }

  /// <summary>
  /// Each call adds deltaTime to curCharge, capped at fullChargeTime, and spends the same deltaTime
  /// of stamina, so a full charge costs fullChargeTime stamina. For example, with maxStamina 2 and
  /// fullChargeTime 1, one second of holding leaves stamina at 1 and completes the charge. Setting
  /// charging pauses recharge.
  /// </summary>
  public virtual void Charge() {
    if (this.weaponChargeParticle != null) {
      this.weaponChargeParticle.SetActive(true);
    }
    if (!this.isOverheated && this.curCharge <= 0) {
      this.staminaBar.SetColor(this.staminaColor);
    }
    if (this.curStamina > 0 && !this.isOverheated && !this.chargeComplete) {
      this.charging = true;
      this.curCharge += Time.deltaTime;
      this.curCharge = Mathf.Min(this.fullChargeTime, this.curCharge);
      this.SpendStamina(Time.deltaTime);
      float fillAmt = this.curStamina / this.maxStamina;
      this.staminaBar.SetProgress(fillAmt);
      LeanTween.color(this.staminaBar.fillTransform.gameObject, this.chargeColor, this.fullChargeTime * 5f);
    }

    // Once chargeComplete is set, the guard above stops further charging and stamina use.
    if (!this.chargeComplete && this.curCharge >= this.fullChargeTime) { //charge completed
      this.ChargeComplete();
    }
  }

  /// <summary>
  /// Refills at maxStamina/staminaRechargeTime per second, so an empty bar refills in
  /// staminaRechargeTime seconds. For example, max 2 and recharge time 3 gives about 0.67 per
  /// second. The loop ends at full and plays the ready sound.
  /// </summary>
  protected IEnumerator StaminaRecharge() {
    while (this.curStamina < this.maxStamina) {
      if (!this.charging) {//may not recharge when charging bullet
        this.curStamina += Time.deltaTime * this.maxStamina / this.staminaRechargeTime;
        this.curStamina = Mathf.Min(this.maxStamina, this.curStamina);
      }
      float staminaFillAmt = this.curStamina / this.maxStamina;
      this.staminaBar.SetProgress(staminaFillAmt);

      if (this.isOverheated && staminaFillAmt >= 1f) {
        //show full stamina bar
        this.staminaBar.SetColor(this.staminaColor); //reset the stamina bar to proper color when recharged and weapon is overheated
      }

      // Zeroing curFadeTime every frame keeps the bar visible for as long as recharge runs.
      this.curFadeTime = 0f;
      if (this.curStamina >= this.maxStamina) {
        if (!this.chargeComplete && this.curFadeTime < this.maxFadeTime + 1f) {
          // Overheat clears only on a full refill while no completed charge is held.
          this.isOverheated = false;
          if (this._fadeCoroutine == null) {
            this._fadeCoroutine = StartCoroutine(this.FadeoutStamina());
          }
        }
      }
      yield return null;
    }
    MusicManager.S.PlayShot(this.sfx_weaponReady, this.transform.position);
  }

  protected IEnumerator FadeoutStamina() {
    while (this.enabled) {
      // Waiting a frame before counting lets callers reset curFadeTime first. Clearing
      // _fadeCoroutine at the end lets others start a new fade.
      yield return null;

      this.curFadeTime += Time.deltaTime;
      if (this.curFadeTime > this.maxFadeTime) {
        this.staminaBar.Hide(1.5f);
        break;
      }
    }
    this._fadeCoroutine = null;
  }

  protected bool CheckStamina(float requiredStamina) {
    // Overheat blocks attacks whatever the amount requested.
    if (this.curStamina < requiredStamina || this.isOverheated) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// The clamp keeps stamina at zero or above. A spend below the attack cost overheats the weapon;
  /// for example, with max 2 and cost 0.8, the bar goes 2, then 1.2, then 0.4, and the second shot
  /// overheats. Recharge starts only when the bar was full before this spend; otherwise a recharge
  /// already running keeps going until full.
  /// </summary>
  public void SpendStamina(float costStamina) {
    float curStamina = this.curStamina;
    this.curStamina -= costStamina;
    this.curStamina = Mathf.Max(0, this.curStamina);
    this.staminaBar.Show();
    if (this.curStamina < this.staminaAttackCost && !this.isOverheated) {
      this.RunoutStamina();
    }
    if (curStamina >= this.maxStamina) { //begin recharge
      StartCoroutine(this.StaminaRecharge());
    }
  }

  /// <summary>
  /// Overheats the weapon, drops input, clears all charge state and turns the bar red until
  /// recharge restores its colour.
  /// </summary>
  protected virtual void RunoutStamina() {
    this.isOverheated = true;
    this.isInputDown = false;
    if (this.curCharge <= 0) {
      this.Fire();
    }
    if (this.fireMode == FireMode.ActiveObject) {
      this.CancelFire();
    }
    this.curStamina = 0; //set stamina to zero in case it went negative from overspending stamina cost
    this.curCharge = 0;
    this.curFadeTime = 0;
    this.chargeComplete = false;
    this.charging = false;
    //set stamina bar to red to indicate stamina has runout, it will actually update the color when it finally begins updating again
    this.staminaBar.SetColor(Color.red, 0.5f);
  }

  public void ChargeComplete() {
    this.staminaBar.SetColor(this.chargeColor, 0.2f);
    this.chargeComplete = true;
    // Clearing charging lets recharge resume while the charged shot is held.
    this.charging = false;
    this.chargeParticle.SetActive(true);
  }

  /// <summary>
  /// Clears charge and input state after a shot or a reset, and restarts the bar fade when stamina
  /// is already full.
  /// </summary>
  public virtual void ResetCharge() {
    if (this.curStamina >= this.maxStamina) {
      this.curFadeTime = this.maxFadeTime;
      if (this._fadeCoroutine == null) {
        this._fadeCoroutine = StartCoroutine(this.FadeoutStamina());
      }
    }
    this.curCharge = 0;
    this.curFadeTime = 0;
    this.isInputDown = false;
    this.chargeParticle.SetActive(false);
    this.chargeComplete = false;
    this.charging = false;
    if (!this.isOverheated) {
      this.staminaBar.SetColor(this.staminaColor);
    }
  }

  public void Fire() {
    if (!this.isInputDown) {
      return;
    }
    //if in fullChargeOnly mode, return if not chargeComplete
    if (this.fullChargeOnly && !this.chargeComplete) {
      return;
    }
    if (this.fireMode != FireMode.Continuous) {
      //set multipliers based on current charge amount
      float chargePercentage = this.curCharge / this.fullChargeTime;
      float speedMult = 1f;
      float lifetimeMult = 1f;
      if (this.fullChargeSpeedMultiplier > 1) {
        speedMult += (this.fullChargeSpeedMultiplier - 1f) * chargePercentage;
      }
      if (this.fullChargeLifetimeMultiplier > 1) {
        lifetimeMult += (this.fullChargeLifetimeMultiplier - 1f) * chargePercentage;
      }
      this.turret.SetBulletMultipliers(speedMult, lifetimeMult);
    }

    this.isAttacking = true;
    this.turret.Fire();

    InputManager _im = InputManager.S;
    var shakeParamsToUse = this.overrideDefaultShakeParams ? this.shakeParams : CameraManager.S.defaultShakeParams;
    // Only player-controlled heroes give feedback. Single-player with a focus camera and shake
    // enabled shakes the camera; any other case rumbles the controller with the same parameters.
    if (this._currentHero != null && this._currentHero.IsControlledByPlayer()) {
      if (this.isCameraShakeEnabled && this._currentHero.focusCamera != null && !_im.IsMultiplayer()) {
        this._currentHero.focusCamera.DoShake(shakeParamsToUse, this._currentHero.playerIndex);
      } else {
        _im.StartControllerRumble(this._currentHero.playerIndex, shakeParamsToUse.magnitude, shakeParamsToUse.duration);
      }
    }

    //if not ActiveObject, cannot fire again until finish firing, but do allow weapon to be active afterwards when charging
    if (this.fireMode != FireMode.ActiveObject) {
      // Player heroes use playerFireRate, others use the turret's fireRate. Until FinishFire runs,
      // isAttacking blocks new presses and Continuous holds. ActiveObject stays attacking until
      // CancelFire.
      var turretFireRate = this._currentHero != null && this._currentHero.IsControlledByPlayer() ? this.playerFireRate : this.turret.fireRate;
      Invoke("FinishFire", turretFireRate);
    }

    if (this.fireMode == FireMode.SingleShot) {
      this.ResetCharge();
    }
  }

  public virtual void CancelFire() {//clear up Fire
    // Does nothing unless a shot is active. Otherwise it cancels the scheduled FinishFire and runs
    // it at once, so isAttacking clears immediately.
    if (!this.isAttacking) {
      return;
    }
    this.turret.CancelFire();

    if (IsInvoking("FinishFire")) {
      CancelInvoke("FinishFire");
    }
    this.FinishFire();
  }

  public virtual void FinishFire() {
    this.isAttacking = false;
    if (this.weaponChargeParticle != null) {
      this.weaponChargeParticle.SetActive(false);
    }
  }

  /// <summary>
  /// Clearing the hero stops camera feedback and makes Fire use the turret's fireRate.
  /// </summary>
  public virtual void WeaponReset() {
    this.FinishFire();
    this.ResetCharge();
    this._currentHero = null;
  }

  public void AddWeaponAngle(int toward) {
    // toward gives the direction. For example, rotateSpeed 45, toward 1 and deltaTime 0.02 add 0.9
    // degrees, and the result is clamped to plus or minus maxAngle.
    float newAngle = this.weaponAngle + toward * this.rotateSpeed * Time.deltaTime;
    newAngle = Mathf.Max(-this.maxAngle, Mathf.Min(newAngle, this.maxAngle));
    if (this.weaponAngle != newAngle) {
      this.weaponAngle = newAngle;
      if (this.turretAimingPart != null) {
        this.turretAimingPart.localRotation = Quaternion.Euler(0, 0, this.weaponAngle);
      }
    }
  }

  public Vector2 GetCameraOffset() {
    // At angle 0 with cameraOffset 10 the offset is (10, 0). Scaling x by lossyScale.x turns it
    // negative when the hero is flipped.
    float angle = this.weaponAngle * Mathf.Deg2Rad;
    Vector2 offset = new Vector2(Mathf.Cos(angle) * this.cameraOffset, Mathf.Sin(angle) * this.cameraOffset);
    offset.x *= this.transform.lossyScale.x;//the x-position is dependent on the direction hero is facing
    Vector2 pos = this.transform.position;
    Debug.DrawLine(pos, pos + offset, Color.red);
    return offset;
  }

  //Weapon specific methods
  //show the laser fire duration on the stamina bar, then recharge stamina
  private IEnumerator UpdateLaserFireStamina() {
    this.staminaBar.SetColor(this.chargeColor);
    this.staminaBar.Show();
    this.curStamina = 0;

    //do not reset weapon until after total fire duration has elapsed
    var fireDuration = (this.turret as TurretLaser).fireDuration;
    var startTime = Time.time;
    var timeElapsed = 0f;
		while (timeElapsed < fireDuration) { //run coroutine until fire duration elapses
      var progress = 1f - (timeElapsed / fireDuration); //inverted value
      this.staminaBar.SetProgress(progress); //shows the fire duration of weapon fire
      yield return null;
      timeElapsed = Time.time - startTime;
    }
    this.staminaBar.SetProgress(0); //hide the progress bar
    this.staminaBar.SetColor(Color.red);
    yield return StaminaRecharge();
    this.staminaBar.SetColor(this.staminaColor);
    if (this._fadeCoroutine == null) {
      this._fadeCoroutine = StartCoroutine(this.FadeoutStamina());
    }
  }

  /// <summary>
  /// Sets the angle directly without the maxAngle clamp. Marking the charge complete keeps
  /// fullChargeOnly from blocking the shot, and isInputDown is set only for the duration of the
  /// Fire call.
  /// </summary>
  public void CinematicFire(float newAngle) {
    if (this.weaponAngle != newAngle) {
      this.weaponAngle = newAngle;
      if (this.turretAimingPart != null) {
        this.turretAimingPart.localRotation = Quaternion.Euler(0, 0, this.weaponAngle);
      }
    }
    this.isInputDown = true;
    this.ChargeComplete();
    this.Fire();
    this.isInputDown = false;
  }
}
