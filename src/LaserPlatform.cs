/*
 * Controls a switch-driven platform whose sprite and collider are shown and hidden together. It
 * becomes solid once the trigger count reaches switchNumber, and any deactivation hides it
 * whatever count remains.
 */
using UnityEngine;

//激光平台
public class LaserPlatform : ActiveObject {
    public bool isStartWithSolid;//默认开启才会起作用
    public Collider2D vanishCollider;
    public SpriteRenderer vanishSprite;
	
	void Start () {
        // Without isStartWithSolid, Start leaves the sprite and collider as they are set in the
        // scene.
        if (isStartWithSolid) {
            PlatformOn();
        }
	}

    private void PlatformOff() {
        vanishSprite.enabled = false;
        vanishCollider.enabled = false;
    }

    private void PlatformOn() {
        vanishSprite.enabled = true;
        vanishCollider.enabled = true;
    }

    public override void ActiveTrigger() {
        ++currentTriggerSwitch;
        if (currentTriggerSwitch >= switchNumber) {
            PlatformOn();
        }
    }

    public override void DeactiveTrigger() {
        --currentTriggerSwitch;
        PlatformOff();
    }
}
