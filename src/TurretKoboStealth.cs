/*
 * Hides a turret while something stands in its stealth view field or once it is broken. Start
 * subscribes to the turret's state and fire events, the movement's direction changes and the view
 * field's enter and exit events, and each of these recomputes stealth. Entering stealth moves the
 * object to the player-ignore layer, disarms and disables the turret, and fades its colour.
 * Leaving stealth restores the layer and re-enables the turret only after the colour tween
 * finishes.
 */
using UnityEngine;

public class TurretKoboStealth: MonoBehaviour {
    protected const string kAnimParam_Stealth = "Stealth";

    public ViewField stealthViewField;
    public Turret turret;
    public DestructibleHealth health;
    public Movement movement;

    public Color stealthColor = new Color(1f, 1f, 1f, 0.25f);
    public float colorTweenDuration = 1f;
	
	protected bool isStealth = false;
	protected int originalLayer;
	protected int stealthLayer;
	protected Material _originalMaterial;
	protected SpriteRenderer _spriteRenderer;
	/// <summary>
	/// -1 means no colour tween is running.
	/// </summary>
	private int _tweenID = -1;

	protected void Awake() {
		if(turret != null && turret.destructibleBuilding != null && turret.destructibleBuilding.entitySprite != null) {
			_spriteRenderer = turret.destructibleBuilding.entitySprite;
			_originalMaterial = _spriteRenderer.sharedMaterial;
		}
	}
	
	protected void Start () {
		turret.StateChangedEvent += OnStateChanged;
		
        if(turret.anim != null) {
            turret.anim.SetBool(kAnimParam_Stealth, isStealth);
        }

		if(health != null) {
			// Each shot costs one health point; this is wired only when a health component is
			// assigned.
			turret.FireEvent += OnFire;
		}
		
		if(movement != null) {
			movement.DirectionChangedEvent += OnDirectionChanged;
		}
		
		if(stealthViewField != null) {
			stealthViewField.SeeTargetInEvent += SeeStealthTargetIn;
			stealthViewField.SeeTargetOutEvent += SeeStealthTargetOut;
		}

		originalLayer = gameObject.layer;
		stealthLayer = Layers.PlayerIgnore;

        UpdateIsStealth();
    }

    protected void OnStateChanged(Buildable buildable) {
        UpdateIsStealth();
    }
	
	protected void OnFire() {
		health.TakeDamage(1);
	}

	protected void UpdateIsStealth() {
		Color color = Color.white;
		Material targetMaterial = _originalMaterial;
		bool enableStealth = false;
		bool isBroken = turret.state == BuildableState.Broken;
		if(isBroken) {
			enableStealth = true;
			// Broken overrides the view field and swaps to the shared broken material at white.
			targetMaterial = Singleton<DamageManager>.Instance.brokenItemMaterial;
		} else if(stealthViewField != null && stealthViewField.targets.Count > 0) {
			enableStealth = true;
			color = stealthColor;
        }
        else {
			enableStealth = false;
		}

        // abort if no change
        if(isStealth == enableStealth) {
            // Skipping unchanged states also keeps a running tween from being restarted.
            return;
        }

        isStealth = enableStealth;

		gameObject.layer = isStealth ? stealthLayer : originalLayer;

        if(turret.anim != null) {
            turret.anim.SetBool(kAnimParam_Stealth, isStealth);
        }
		
		if(_spriteRenderer != null) {
			_spriteRenderer.material = targetMaterial;
		}
		
		if(_tweenID > -1) {
			// A newer change cancels the old tween so that a stale completion cannot re-enable the
			// turret.
			LeanTween.cancel(_tweenID);
		}

		LTDescr tween = LeanTween.color(gameObject, color, colorTweenDuration);
		_tweenID = tween.uniqueId;
		if(!isStealth) tween.setOnComplete(UpdateTurretEnabled);
		else UpdateTurretEnabled();
	}

	protected void UpdateTurretEnabled() {
		_tweenID = -1;
		turret.isWeaponSet = !isStealth;
		turret.enabled = !isStealth;
	}
	
	protected void SeeStealthTargetIn(GameObject target) {
        UpdateIsStealth();
    }

	protected void SeeStealthTargetOut(GameObject target) {
        UpdateIsStealth();
    }

	protected void OnDirectionChanged(Directions newDirection) {
        // Sets the facing directly without Flip, so the x scale is not mirrored.
        turret.toward = newDirection;
    }
}
