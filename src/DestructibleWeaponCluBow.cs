/*
 * An arrow that lodges in the first enemy or ground surface it meets, then fades and is destroyed
 * timeforStick seconds later. Ground hits arrive as solid collisions on the arrow head relay and
 * pass through the trigger handler before sticking. Each way of sticking registers the arrow with
 * sourceBow, and TryUnregister undoes that on timeout or destruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestructibleWeaponCluBow : DestructibleWeapon {
    public bool platformableArrows;
    public bool restoreStamina;
    public Rigidbody2D bowHeadRigidbody;
    public CollisionRelay arrowHeadRelay;
    public LayerMask whatIsGround;
    public Transform particleAnchor;
    public GameObject bowResource;
    [NonSerialized] public HeroWeaponCluBow sourceBow;

    private bool isStuckOnGround;
    private DestructibleEnemy _stuckInEnemy;

    private Collider2D _collider;
    private Rigidbody2D _rigidbody;

    public float timeforStick = 5f;
    protected override void Start() {
        base.Start();
        _collider = GetComponent<Collider2D>();
        _rigidbody = GetComponent<Rigidbody2D>();
        // Turned off so the base ground handling does not destroy the arrow; StickInGround takes
        // over instead.
        isDestroyByGround = false;
        arrowHeadRelay.collisionEnterEvent += OnArrowHeadCollision;
    }

    private IEnumerator WaitForArrowTimeOut()
    {
        yield return new WaitForSeconds(timeforStick);
        ArrowTimeOut();
    }

    public void ArrowTimeOut()
    {
        if (_collider == null) {
            return;
        }
        TryUnregister();
        _collider.isTrigger = true;
        // With timeforStick 5, the arrow fades between 5 and 5.5 seconds after sticking, and its
        // root is destroyed at 5.5.
        float fadeTime = 0.5f;
        LeanTween.color(gameObject, Color.clear, fadeTime);
        enabled = false;
        Destroy(rootTransform.gameObject, fadeTime); // using the DestroyObject may affect the pooled object
    }

    protected void OnArrowHeadCollision(Collision2D collision) {
        // The relay's solid contact goes through the trigger path, so an arrow head striking an
        // enemy still sticks and deals damage.
        OnTriggerEnter2D(collision.collider);
        bool hitGround = Layers.IsMatch(collision.gameObject.layer, whatIsGround);
        if (hitGround && !isStuckOnGround) {
            StickInGround(collision.transform);
        }
    }

    protected override void OnTriggerEnter2D(Collider2D collider) {
        // Once stuck anywhere, later contacts are ignored, so an arrow lodges in at most one
        // target.
        if (isStuckOnGround || _stuckInEnemy != null) {
            return;
        }

        _stuckInEnemy = Destructible.TryGetDestructible(collider.gameObject) as DestructibleEnemy;
        if (_stuckInEnemy != null) {
            StickInTarget(_stuckInEnemy.rootTransform);
            // Both colliders are switched off so the lodged arrow makes no further contacts while
            // it rides the enemy.
            _collider.enabled = false;
            arrowHeadRelay.GetComponent<Collider2D>().enabled = false;
            if (sourceBow != null) {
                sourceBow.RegisterArrowStuckInEnemy(this, _stuckInEnemy);
            }
            StartCoroutine(WaitForArrowTimeOut());
        }

        base.OnTriggerEnter2D(collider);
    }

    private void StickInGround(Transform target) {
        isStuckOnGround = true;

        PlayHitEffect(.5f);
        StickInTarget(target);
        StartCoroutine(WaitForArrowTimeOut());
        // Cancels the projectile's pending self-destroy, leaving the timeout as the only end for a
        // grounded arrow.
        gameObject.GetComponent<Projectile>().CancelBulletDestroy();

        // A platformable arrow becomes a solid collider that can be stood on; otherwise it stops
        // colliding.
        if (platformableArrows)
            _collider.isTrigger = false;
        else
            _collider.enabled = false;

        if (restoreStamina && bowResource != null)
        {
            bowResource.SetActive(true);
        }

        if (sourceBow != null) {
            sourceBow.RegisterStuckArrow(this);
        }
    }

    private void StickInTarget(Transform target) {
        particleAnchor.localPosition = new Vector3(0.6f, 0, 0);
        _rigidbody.velocity = Vector2.zero;
        _rigidbody.angularVelocity = 0;
        _rigidbody.isKinematic = true;
        bowHeadRigidbody.simulated = false;
        // The true argument keeps the arrow's world position, so it stays where it hit as the
        // target moves.
        transform.SetParent(target, true);
    }

    protected override void OnDestroy() {
        TryUnregister();
        base.OnDestroy();
    }

    private void TryUnregister() {
        if (sourceBow != null) {
            if (isStuckOnGround) {
                sourceBow.UnregisterStuckArrow(this);
            }
            if (_stuckInEnemy != null) {
                sourceBow.UnregisterArrowStuckInEnemy(this, _stuckInEnemy);
                _stuckInEnemy = null;
            }
            // Clearing sourceBow turns later calls into no-ops, so ArrowTimeOut followed by
            // OnDestroy unregisters only once.
            sourceBow = null;
        }
    }
}
