/*
 * Tracks a hero's stamina and weapon charge and drives the stamina bar's fill scale and color.
 * Init must supply the hero before anything reads it. RechargeStamina, UpdateDying and OnCharge
 * advance by Time.deltaTime. Spending or a failed check can set the tired flag, which fails checks
 * and blocks charging until stamina again reaches the current weapon's attack cost. Color fades
 * run through one LeanTween tween at a time, while the fill is eased toward chargeColor directly
 * during a charge.
 */
using UnityEngine;
/// <summary>
/// Hero stamina.
/// DOES NOT require HeroWeapon to exist, but requires some methods to be callable
/// </summary>
public class HeroStamina : MonoBehaviour {

	#region Stamina GUI
	public GameObject guiStaminaBar;
	public GameObject guiStaminaFill;
	/// <summary>
	/// Seconds stamina has stayed full. The bar fades once this reaches startFadeTime, and drops,
	/// charge resets and running out set it back to zero.
	/// </summary>
	public float curFadeTime = 0.0f;
	public Color staminaColor;
	public Color chargeColor;
	public GameObject chargeParticle;
	#endregion Stamina GUI

	#region Stamina Public
	// Public Serializable

	public float maxStamina = 2f;
	[Tooltip("Number of seconds it takes to recharge stamina. " +
		"If <= 0, then stamina will not recharge.")]
	public float staminaRechargeTime = 3.0f;
	#endregion Stamina Public

	#region Stamina Public NonSerializable
	// Public Not Serializable
	private bool _sweetSpot = false;
	/// <summary>
	/// True for sweetSpotTime seconds after a charge completes.
	/// </summary>
	public bool sweetSpot {
		get { return _sweetSpot; }
	}

	/// <summary>
	/// Returns the number of available stamina.
	/// </summary>
	private float _curStamina = 0.0f;
	public float curStamina {
		get { return _curStamina; }
	}

	private float _curCharge = 0.0f;
	public float curCharge {
		get { return _curCharge; }
	}

	private bool _chargeComplete = false;
	public bool chargeComplete {
		get { return _chargeComplete; }
	}

	private bool _tired = false;
	public bool tired {
		get { return _tired; }
	}
	#endregion Stamina Public NonSerializable

	#region Stamina Private NonSerializable
	// Private Not Serializable
	private SpriteRenderer _barSprite;
	private SpriteRenderer _fillSprite;
	private int _tweenID = -1;
	private Hero _hero;
	/// <summary>
	/// Active recharge time. SetStaminaRechargeTime overrides it and ResetStaminaRechargeTime
	/// restores the inspector value.
	/// </summary>
	private float _currStaminaRechargeTime;
	#endregion Stamina Private NonSerializable


	#region Heal Stamina While Dying
	private const float sweetSpotTime = 0.45f;
	/// <summary>
	/// Seconds stamina must stay full before the bar fades out.
	/// </summary>
	private const float startFadeTime = 0.5f;
	#endregion Heal Stamina While Dying

	/// <summary>
	/// Fraction of the given time used as the smoothing time in ColorUpdate.
	/// </summary>
	private const float updateTimePercentage = 0.05f;

	void Awake() {
		this._currStaminaRechargeTime = staminaRechargeTime;
		this._barSprite = this.guiStaminaBar.GetComponentInChildren<SpriteRenderer> ();
		this._fillSprite = this.guiStaminaFill.GetComponentInChildren<SpriteRenderer>();
		// The bar sprites are shown only when HeroManager has stamina enabled.
		var healthOnlyMode = HeroManager.S.isStaminaEnabled;
		this._barSprite.enabled = healthOnlyMode;
		this._fillSprite.enabled = healthOnlyMode;
	}

	public void Init(Hero hero) {
		this._hero = hero;
		this.SetCurrentStamina (this.maxStamina);
	}

	/// <summary>
	/// Refills at 4 per second only while the hero is healed, then revives once full. From zero
	/// with maxStamina 2, that takes 0.5 s.
	/// </summary>
	public void UpdateDying() {
		if (this._hero.isHealed) {
			float regainStaminaRate = 4;
			this.SetCurrentStamina(this._curStamina + Time.deltaTime * regainStaminaRate);
			if (this._curStamina >= this.maxStamina) {
				this._hero.Revive();
			}
		}
	}

	/// <summary>
	/// Sets current stamina and updates the scale of the stamina fill.
	/// </summary>
	/// <param name="newValue">New value for stamina.</param>
	private void SetCurrentStamina(float newValue) {
		// Clamped to 0 through maxStamina and shown as vertical fill; 0.5 of 2 gives a y scale of
		// 0.25.
		this._curStamina = Mathf.Clamp (newValue, 0.0f, this.maxStamina);
		Vector3 scale = this.guiStaminaFill.transform.localScale;
		scale.y = this._curStamina/maxStamina;
		this.guiStaminaFill.transform.localScale = scale;
	}

	/// <summary>
	/// Checks how much stamina the hero has.
	/// If stamina is sufficient for the required amount, CheckStamina(requiredStamina) returns true.
	/// Else, CheckStamina(requiredStamina) returns false and plays an invalid sound.
	/// </summary>
	/// <returns><c>true</c>, if sufficient stamina was found, <c>false</c> otherwise.</returns>
	/// <param name="requiredStamina">Required amount of stamina.</param>
	public bool CheckStamina(float requiredStamina) {
		// Being tired fails the check even with enough stamina. Every failure runs RunoutStamina,
		// which also cancels any charge and starts turning the bar red.
		if (this._curStamina < requiredStamina || this._tired) {
			RunoutStamina();
			MusicManager.S.PlayShot(MusicManager.S.sfx_invalid);
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Spends the stamina.
	/// </summary>
	/// <param name="costStamina">Cost stamina.</param>
	public void SpendStamina(float costStamina) {
		// With stamina disabled, spending does nothing, so stamina never drops here.
		if (!HeroManager.S.isStaminaEnabled) {
			return;
		}

		this.SetCurrentStamina (this._curStamina - costStamina);
		this.ShowStaminaBar ();
		// Rechecking against the attack cost marks the hero tired as soon as stamina falls below
		// it, and plays the invalid sound.
		this.CheckStamina (this._hero.currentWeapon.staminaAttackCost);
	}

	/// <summary>
	/// Marks the hero as tired, cancels any charge and turns the stamina bar red.
	/// </summary>
	public virtual void RunoutStamina() {
		this._tired = true;
		this._curCharge = 0.0f;
		this.curFadeTime = 0;
		this._chargeComplete = false;
		this.charging = false;
		this.ChangeStaminaColor (Color.red, 0.5f);
		this._hero.RunoutStamina();
	}

	public void SetStaminaRechargeTime(float overrideValue) {
		this._currStaminaRechargeTime = overrideValue;
	}

	public void ResetStaminaRechargeTime() {
		this._currStaminaRechargeTime = this.staminaRechargeTime;
	}

	/// <summary>
	/// Set while charge time is being added, and passive recharge pauses while it is set.
	/// </summary>
	[System.NonSerialized]
	public bool charging;
	/// <summary>
	/// Recharges stamina. Works at an inverse proportion to staminaRechargeTime.
	/// 
	/// If sufficient stamina is regained while the hero is tired, ShowStaminaBar() is called.
	/// If stamina is full, the stamina bar fades out.
	/// </summary>
	public void RechargeStamina() {
		// Recharge adds maxStamina per recharge time: with 2 and 3 s, that is about 0.67 per
		// second. A time of zero or less stops passive recharge.
		if (this._curStamina < this.maxStamina) {
			if (!this.charging && this._currStaminaRechargeTime > 0) {
				this._curStamina += Time.deltaTime * maxStamina / this._currStaminaRechargeTime;
				this.SetCurrentStamina (this._curStamina);
			}
			if (this._tired && this._curStamina >= this._hero.currentWeapon.staminaAttackCost) {
				ShowStaminaBar ();
				this._tired = false;
			}
			this.curFadeTime = 0;
		} else if (!this._chargeComplete && this.curFadeTime < startFadeTime) {
			this.curFadeTime += Time.deltaTime;
			this._tired = false;
			if (this.curFadeTime >= startFadeTime) {
				this.HideStaminaBar ();
			}
		}
	}

	public void IncreaseStamina(float increaseAmount) {
		this.SetCurrentStamina (this._curStamina + increaseAmount);
		if (this._tired && this._curStamina >= this._hero.currentWeapon.staminaAttackCost) {
			this._tired = false;
		}
		ShowStaminaBar ();
		// Hidden again after one second even if stamina is not full.
		Invoke ("HideStaminaBar", 1f);
	}

	public void ShowStaminaBar() {
		if (!HeroManager.S.isStaminaEnabled) {
			return;
		}
		this.ChangeStaminaColor(staminaColor, 0.01f);
		this.SetStaminaBarActive (true);
	}

	public void HideStaminaBar() {
		this.ChangeStaminaColor(Color.clear, 1.5f);
	}

	public void ChangeStaminaColor(Color newColor, float transitionTime) {
		// Only the bar sprite's color is compared. A running tween is cancelled first so two fades
		// never fight.
		if (this._barSprite.color == newColor) {
			return;
		}
		if (_tweenID > -1) {
			LeanTween.cancel(this._tweenID);
		}
		var lTDescr = LeanTween.value(this._barSprite.gameObject,
			this.UpdateStaminaColor,
			this._barSprite.color,
			newColor,
			transitionTime);
		this._tweenID = lTDescr.id;
	}

	private void UpdateStaminaColor(Color color) {
		this._barSprite.color = color;
		this._fillSprite.color = color;
	}

	public void OnSwitchedActive() {
		ShowStaminaBar();
		this.curFadeTime = 0f;
		this.charging = false;
	}

	public void OnFaint() {
		this.SetCurrentStamina(0);
	}

	public void SetStaminaBarActive(bool active) {
		this.guiStaminaBar.SetActive(active);
		this.guiStaminaFill.SetActive(active);
	}

	public void OnReviveStart() {
		this.ChangeStaminaColor(Color.red, 0.2f);
		this.SetStaminaBarActive(true);
	}

	public void OnReviveComplete() {
		this.SetCurrentStamina(this.maxStamina);
		this.ShowStaminaBar();
	}

	/// <summary>
	/// Charge weapon while button is being held. Used for things like BallBlasta.
	/// </summary>
	public void OnCharge() {
		AddChargeTime(Time.deltaTime);
	}

	public void SetFullCharge() {
		AddChargeTime(this._hero.currentWeapon.fullChargeTime);
	}

	/// <summary>
	/// Returns once charge is complete. A non-chargeable weapon is marked complete at once with
	/// zero charge, which skips the charge visuals. Charge grows only with stamina above zero and
	/// no tired flag, and is capped at the weapon's fullChargeTime.
	/// </summary>
	protected void AddChargeTime(float deltaTime) {
		if (this.chargeComplete) {
			return;
		}

		if (!this._hero.currentWeapon.isChargeable) {
			this._curCharge = 0f;
			this._chargeComplete = true;
			return;
		}

		if (!this._tired && this._curCharge <= 0.0f) {
			this.ShowStaminaBar ();
		}

		if (this._curStamina > 0f && !this._tired && !this._chargeComplete) {
			charging = true;
			this._curCharge += deltaTime;
			this._curCharge = Mathf.Min(this._hero.currentWeapon.fullChargeTime, this._curCharge);

			this.ColorUpdate(this._fillSprite, this.chargeColor, this._hero.currentWeapon.fullChargeTime);
		}

		// The animator's Charge value is 0.1 after 0.25 s of charging, 1 on completion and -1
		// after a reset.
		if (this._hero.currentWeapon.useChargeAnimations &&
			this._curCharge > 0.25f &&
			!this._tired && !this._chargeComplete) {
			this._hero.anim.SetFloat("Charge", 0.1f);
		}

		if (!this._chargeComplete && this._curCharge >= this._hero.currentWeapon.fullChargeTime) {
			this.ChargeComplete ();
		}
	}

	protected void ColorUpdate(SpriteRenderer spriteRenderer, Color targetColor, float time) {
		Color actual = spriteRenderer.color;
		Color nextColor = actual;
		Color velocityColor = Color.clear;

		time *= updateTimePercentage;
		// velocityColor restarts at zero on every call, so each call is one separate SmoothDamp
		// step. With a 1 s full charge the smoothing time is 0.05 s.
		nextColor.r = Mathf.SmoothDamp(actual.r, targetColor.r, ref velocityColor.r, time);
		nextColor.g = Mathf.SmoothDamp(actual.g, targetColor.g, ref velocityColor.g, time);
		nextColor.b = Mathf.SmoothDamp(actual.b, targetColor.b, ref velocityColor.b, time);
		nextColor.a = Mathf.SmoothDamp(actual.a, targetColor.a, ref velocityColor.a, time);
		spriteRenderer.color = nextColor;
	}

	protected void ChargeComplete() {
		this.ChangeStaminaColor(this.chargeColor, 0.2f);
		if (this._hero.currentWeapon.useChargeAnimations) {
			this._hero.anim.SetFloat("Charge", 1);
		}

		var sfxIDName = this._hero.heroAudio.sfx_fullChargeWeapon;
		if (!string.IsNullOrEmpty(sfxIDName)) {
			MusicManager.S.PlayShot(sfxIDName, transform.position);
		}

		this._chargeComplete = true;
		this.charging = false;
		// The particle shows only with stamina enabled, and TurnOffSweetSpot or ResetCharge hides
		// it.
		this.chargeParticle.SetActive (HeroManager.S.isStaminaEnabled);
		this.TurnOnSweetSpot();
		// Invoke finds the method by its name string, so renaming TurnOffSweetSpot breaks the
		// sweet spot timeout.
		Invoke("TurnOffSweetSpot", sweetSpotTime);
	}

	public void TurnOnSweetSpot() {
		this._sweetSpot = true;
	}

	public void TurnOffSweetSpot() {
		this._sweetSpot = false;
		chargeParticle.SetActive(false);
	}

	public void ResetCharge() {
		this.curFadeTime = 0;
		this._curCharge = 0;
		this.chargeParticle.SetActive(false);
		this._hero.anim.SetFloat("Charge", -1);
		this._chargeComplete = false;
		this.charging = false;
		// A tired hero's red bar is left as it is.
		if (!this._tired) {
			this.ShowStaminaBar ();
		}
	}
}
