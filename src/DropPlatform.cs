/*
 * Makes a platform drop when an object on a drop-platform layer touches it, then fade out and
 * either be destroyed or be handed back to its controller for respawn. TryDrop and Drop both start
 * DropCoroutine, and its handle doubles as the isDropping flag, which blocks a second drop. The
 * coroutine waits the stay delay, frees the rigidbody, waits dropTime and starts the fade.
 * FadeOutPlatform disables the collider and tweens alpha to zero, then calls DestroyPlatform.
 * ResetPlatform puts the body back, kinematic, at its start position and fades it in;
 * EnablePlatform turns the collider back on.
 */
using System;
using System.Collections;
using UnityEngine;

public class DropPlatform : MonoBehaviour {
    public DropPlatformControll platformController;
    public Collider2D platformCollider;//platform's collider for model 1
    public Rigidbody2D rigidBody2D;//platform's rigidbody
    public GameObject hitFxPrefab;
    [FMODUnity.EventRef] public string sfx_drop = "event:/prop/platform_fall";
    [FMODUnity.EventRef] public string sfx_impact = "event:/prop/haz_stalac_impact";

    private Vector3 originPosition;
    private Animator anim;

    public bool ignoreProjectiles = true;
    public float stayTime = 1f;
    public float dropTime = .1f;
    public float fadeTime = 1f;

    public event Action DroppedEvent;

    /// <summary>
    /// True from the moment a drop is scheduled until DropCoroutine finishes or ResetPlatform stops
    /// it.
    /// </summary>
    public bool isDropping => dropCoroutine != null;
    private Coroutine dropCoroutine;
    private int _dropStartFrame;
    private bool _isFading = false;

    private void Start() {
        originPosition = transform.position;
        anim = GetComponent<Animator>();
    }

    public int GetFramesSinceLastDrop() {
        return Time.frameCount - _dropStartFrame;
    }

    void OnCollisionEnter2D(Collision2D coll) {
        GameObject collGO = coll.gameObject;
        // While falling, a hit with anything outside the drop mask only plays the impact sound and
        // cannot start another drop.
        if (isDropping && !Layers.IsMatch(collGO.layer, Layers.DropPlatformMask)) {
            if (!string.IsNullOrEmpty(sfx_impact)) {
                MusicManager.S.PlayShot(sfx_impact, transform.position);
            }
            return;
        }
        TryDrop(collGO);
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider) {
        TryDrop(collider.gameObject);
    }

    private void TryDrop(GameObject triggerGO) {
        if (dropCoroutine != null) {
            return;
        } else if (ignoreProjectiles && triggerGO.GetComponent<Projectile>() != null) {
            return;
        } else if (!isDropping && Layers.IsMatch(triggerGO.layer, Layers.DropPlatformMask)) {
            dropCoroutine = StartCoroutine(DropCoroutine(stayTime));
        }
    }

    public void Drop() {
        if(dropCoroutine == null) {
            dropCoroutine = StartCoroutine(DropCoroutine(0f));
        }
    }

    private IEnumerator DropCoroutine(float delay) {
        // int.MaxValue makes GetFramesSinceLastDrop negative during the delay, so frame-count
        // checks treat the platform as not yet released.
        _dropStartFrame = int.MaxValue;

        if (hitFxPrefab != null) {
            PoolManager.S.TryPlayPooledEffect(hitFxPrefab, transform.position);
        }

        if (delay > 0f) {
            // Only the delayed path plays the Fall animation; Drop() passes zero and releases at
            // once.
            anim.SetTrigger("Fall");
            yield return new WaitForSeconds(delay);
        }

        // Records the frame of actual release, which GetFramesSinceLastDrop reads.
        _dropStartFrame = Time.frameCount;

        if (DroppedEvent != null) {
            DroppedEvent();
        }
        
        MusicManager.S.PlayShot(sfx_drop, transform.position);
        // Turning off kinematic lets gravity move the body.
        rigidBody2D.isKinematic = false;//open rigidbody
        yield return new WaitForSeconds(dropTime);
        FadeOutPlatform();
        // Cleared only after the fade has begun, so isDropping stays true until then.
        dropCoroutine = null;
    }

    public void FadeOutPlatform() {
        // _isFading keeps repeated calls from stacking tweens; only ResetPlatform clears it.
        if (!_isFading) {
            _isFading = true;
            platformCollider.enabled = false;

            LTDescr fadeDescr = LeanTween.alpha(gameObject, 0f, fadeTime);
            fadeDescr.setRecursive(true);
            // setRecursive applies the alpha to child objects as well.
            fadeDescr.setOnComplete(DestroyPlatform);
        }
    }

    public void DestroyPlatform() {
        // With a controller, the object is kept so it can respawn; without one, it is destroyed.
        if (platformController != null) {
            platformController.PlatformDestroy();
        } else {
            Destroy(gameObject);
        }
    }

    public void ResetPlatform() {
        transform.eulerAngles = Vector3.zero;
        anim.SetBool("FadeIn", true);
        // The collider stays disabled here; EnablePlatform turns it back on.
        LeanTween.alpha(gameObject, 1f, fadeTime).setRecursive(true);
        _isFading = false;

        transform.position = originPosition;

        rigidBody2D.isKinematic = true;
        rigidBody2D.velocity = Vector2.zero;
        rigidBody2D.angularVelocity = 0f;

        // Stopping the coroutine keeps a pending drop from releasing the platform after the reset.
        if (dropCoroutine != null) {
            StopCoroutine(dropCoroutine);
            dropCoroutine = null;
        }
    }

    public void EnablePlatform() {
        platformCollider.enabled = true;//open collider
        anim.SetBool("FadeIn", false);
    }

}
