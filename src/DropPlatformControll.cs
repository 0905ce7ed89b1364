/*
 * Owns one DropPlatform and drives it from switches. Reaching the switch count drops the platform,
 * and triggering again while it is still dropping schedules a reset after the fade time. When the
 * platform reports its destruction, a reset follows after respawnTime plus the fade time. The
 * optional damage trigger is turned off when the ground relay reports contact with ground, and
 * turned back on at each reset.
 */
using UnityEngine;

public class DropPlatformControll : ActiveObject {
    public GameObject currentPlatform;//platform prefab
    protected DropPlatform dropPlatform;//drop platform script
    public float respawnTime = 5.0f;
    public CollisionRelay groundColliderRelay;
    public Collider2D damageTrigger;
    public bool isStartwithVanish;//start with or without ground
	
    void Start() {
        dropPlatform = currentPlatform.GetComponent<DropPlatform>();
        if (isStartwithVanish) {
            // With respawnTime at zero, PlatformDestroy schedules no respawn.
            respawnTime = 0f;
            dropPlatform.FadeOutPlatform();
        }
        if(damageTrigger != null) {
            // Subscribed only when a damage trigger exists, because the handler disables it.
            groundColliderRelay.collisionEnterEvent += OnGroundColliderCollision;
        }
    }

    void PlatformDrop() {
        dropPlatform.Drop();
    }

    void DelayPlatformReset() {
        // The reset runs fadeTime seconds after this call.
        Invoke("ResetPlatform", dropPlatform.fadeTime);
    }

    void ResetPlatform() {
        dropPlatform.ResetPlatform();
        if (damageTrigger != null) {
            damageTrigger.enabled = true;
        }
    }

    //Active Trigger
    public override void ActiveTrigger() {
        ++currentTriggerSwitch;
        if (currentTriggerSwitch >= switchNumber) {
            if (!isStartwithVanish && !dropPlatform.isDropping) {
                PlatformDrop();
            }else if (dropPlatform.isDropping) {
                DelayPlatformReset();
            }
        }
    }

    //Deactive Trigger
    public override void DeactiveTrigger() {
        --currentTriggerSwitch;
    }

    /// <summary>
    /// Repeats the ActiveTrigger decision without changing the trigger count.
    /// </summary>
    public void CheckSwitch() {
        if (currentTriggerSwitch >= switchNumber) {
            if (!isStartwithVanish && !dropPlatform.isDropping) {
                PlatformDrop();
            }else if (dropPlatform.isDropping) {
                DelayPlatformReset();
            }
        }
    }

    public void PlatformDestroy() {//delay platform when it is destroyed
        if (respawnTime > 0.0f) {
            // The total wait before a reset is respawnTime plus fadeTime, for example 5 + 1 = 6
            // seconds with the defaults.
            Invoke("DelayPlatformReset", respawnTime);
        }
    }

    protected void OnGroundColliderCollision(Collision2D collision) {
        bool checkGround = Layers.IsMatch(collision.gameObject.layer, Layers.GroundMask);
        if (checkGround) {
            // Ground contacts within two frames of release are ignored, and so are contacts during
            // the stay delay, when the frame count comes out negative.
            if (dropPlatform.GetFramesSinceLastDrop() < 2) {
                return;
            }
            damageTrigger.enabled = false;
        }
    }
}
