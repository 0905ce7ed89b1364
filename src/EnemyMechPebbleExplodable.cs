/*
 * A ground enemy that, after enough non-melee hits, curls into a rolling ball. Curling swaps its
 * body and roll colliders, frees rotation, stops walking and starts a roll sound loop. Two timers
 * start at that moment: TurnIntoRegular restores the walking form after changeBackTime, waiting
 * while ice damage is active, and ResetTurtle re-arms hit counting after turtleCDTime. When
 * explodable, the first curl also turns on crystal contact checks and starts a self-destruct
 * countdown; touching a crystal cancels the countdown and kills the enemy at once. Knockbacks
 * while curled set isBouncing, which suppresses movement updates and flipping until it uncurls.
 */
using System.Collections;
using UnityEngine;

public class EnemyMechPebbleExplodable : EnemyGround
{
    private const string kAnimParam_Stunned = "Stunned";

    public Color turtleColor;
    public Collider2D rotateCollider;
    public float changeBackTime = 3f;
    public float turtleCDTime = 4f;
    public float selfDestructDelay = 5f;
    public int stunrequiredHit = 3;
    public Vector2 addBounceForce = new Vector2(3, 5);

    [FMODUnity.EventRef]
    public string sfxRollLoop = "event:/enemy/pebble/roll_loop";
    [FMODUnity.EventRef]
    public string sfxExplode = "event:/enemy/explode_pebble/explode";

    [Tooltip("Explode on contact with InteractiveEnergyCrystal; self-destruct when hit")]
    public bool isExplodable = true;
    protected bool canTurtle = true;
    protected bool _isTurtled;
    public bool isTurtled { get { return _isTurtled; } }
    protected int hitCounter;

    private bool isBouncing;

    protected bool _crystalCheckEnabled;
    protected Coroutine _selfDestructCoroutine;

    protected int _colorTweenID = -1;

    protected FMOD.Studio.EventInstance _sfxRollLoop;

    protected override void Awake()
    {
        base.Awake();
        // It starts in walking form with only the body collider active; TurnIntoBall and
        // TurnIntoRegular swap these two colliders.
        bodyCollider.gameObject.SetActive(true);
        rotateCollider.gameObject.SetActive(false);
    }

    protected void OnDisable()
    {
        // Releasing the roll loop on disable and nulling the field lets TurnIntoBall fetch a fresh
        // instance later.
        if (musicManager != null && _sfxRollLoop != null)
        {
            musicManager.ReleaseEventInstance(_sfxRollLoop);
            _sfxRollLoop = null;
        }
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);

        // Crystal checks are on only after the enemy has curled while explodable, and a dead enemy
        // skips them.
        if (_crystalCheckEnabled && !isDead)
        {
            InteractiveEnergyCrystal entityComponent = collision.gameObject.GetComponent<InteractiveEnergyCrystal>();
            if (entityComponent != null)
            {
                entityComponent.ExternalInteractive();

                // The countdown is stopped before the kill so SelfDestruct cannot later call
                // KillEnemy again and play the explode sound.
                if (_selfDestructCoroutine != null)
                {
                    StopCoroutine(_selfDestructCoroutine);
                    _selfDestructCoroutine = null;
                }

                destructible.KillEnemy();
            }
        }
    }

    protected override void UpdateEnemyMovement()
    {
        if (!isBouncing)
            base.UpdateEnemyMovement();
    }

    public override void GetHit(DestructibleDamage collisionDestruct)
    {
        // Melee hits are ignored entirely and never count toward curling.
        if ((collisionDestruct.weaponType & WeaponTypes.MELEE) != 0)
            return;

        // canTurtle is false from the curl until ResetTurtle, so hits in that window are not
        // counted. For example, with stunrequiredHit 3, the third ranged hit resets the counter to
        // 0 and curls the enemy.
        if (canTurtle)
        {
            hitCounter++;
            if (hitCounter >= stunrequiredHit)
            {
                hitCounter = 0;
                TurnIntoBall();

                // This runs after TurnIntoBall. On an explodable first curl, it cancels the red
                // tween SelfDestruct has just started and fades toward turtleColor instead.
                if (_colorTweenID > -1)
                    LeanTween.cancel(_colorTweenID);

                LTDescr spriteBlinkTween = LeanTween.color(destructible.entitySprite.gameObject, turtleColor, 1.0f);
                _colorTweenID = spriteBlinkTween.id;
            }
        }
    }

    public void SetIsPickedUp(bool isPickedUp)
    {
        // The stunned animation stays on while curled, even when isPickedUp is false.
        anim.SetBool(kAnimParam_Stunned, isPickedUp || _isTurtled);
    }

    protected void TurnIntoBall()
    {
        anim.SetBool(kAnimParam_Stunned, true);
        _isTurtled = true;
        canTurtle = false;
        foot.SetActive(false);
        rotateCollider.gameObject.SetActive(true);
        bodyCollider.gameObject.SetActive(false);
        // Only the FreezeRotation bit is cleared so the ball can roll; other constraints are kept.
        rigidBody2D.constraints &= ~RigidbodyConstraints2D.FreezeRotation;
        isStopMovement = true;
        StartCoroutine(TurnIntoRegular());
        // canTurtle returns after turtleCDTime no matter when the enemy uncurls; with the
        // defaults, that is 4 s against 3 s to uncurl.
        Invoke("ResetTurtle", turtleCDTime);

        // _crystalCheckEnabled is never reset, so only the first curl starts the countdown.
        if (isExplodable && !_crystalCheckEnabled)
        {
            _crystalCheckEnabled = true;
            _selfDestructCoroutine = StartCoroutine(SelfDestruct());
        }
        
        // The loop instance is reused across curls; TurnIntoRegular stops it and OnDisable
        // releases it.
        if(_sfxRollLoop == null)
        {
            _sfxRollLoop = musicManager.GetEventInstance(sfxRollLoop);
        }
        musicManager.SetEventPosition(_sfxRollLoop, transform.position);
        _sfxRollLoop.start();
    }

    protected IEnumerator SelfDestruct()
    {
        GameObject spriteGO = destructible.entitySprite.gameObject;
        Vector2 prevScale = transform.localScale;
        // The target scale is 1.5 times the enemy's own scale and is applied to the sprite object;
        // the ping-pong loop pulses between the two scales.
        Vector3 newScale = new Vector3(1.5f * prevScale.x, 1.5f * prevScale.y, 1);

        LTDescr scaleTween = LeanTween.scale(spriteGO, newScale, 0.8f);
        scaleTween.setLoopPingPong();

        if (_colorTweenID > -1)
            LeanTween.cancel(_colorTweenID);

        LTDescr colorTween = LeanTween.color(spriteGO, Color.red, 1.0f);
        _colorTweenID = colorTween.id;

        // TurnIntoRegular does not stop this wait, so the kill comes selfDestructDelay after the
        // first curl even if the enemy is walking again.
        yield return new WaitForSeconds(selfDestructDelay);
        destructible.KillEnemy();
        MusicManager.S.PlayShot(sfxExplode, transform.position, null);
    }

    public IEnumerator TurnIntoRegular()
    {
        yield return new WaitForSeconds(changeBackTime);

        // Uncurling is held back while the ice damage element is active, checked once per frame.
        while (destructible.IsDamageElementActive(DamageElements.ICE))
            yield return null;

        _isTurtled = false;

        // This clears the rotation built up while rolling before FreezeRotation is set again.
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        enemyBody.transform.localRotation = Quaternion.identity;
        foot.SetActive(true);
        rotateCollider.gameObject.SetActive(false);
        bodyCollider.gameObject.SetActive(true);
        rigidBody2D.constraints |= RigidbodyConstraints2D.FreezeRotation;
        // Clearing isBouncing re-enables movement updates and flipping.
        isBouncing = false;
        ResumeMovement();

        anim.SetBool(kAnimParam_Stunned, false);

        // This sets the walking velocity in the facing direction; for example, direction -1 and
        // speedH 2 give (-2, 0).
        var vel = new Vector2(speedH * (int)direction, 0);
        rigidBody2D.velocity = vel;

        // If the facing sign and the world x scale disagree, the local x scale is mirrored so the
        // sprite matches direction.
        if ((int)direction * transform.lossyScale.x < 0)
        {
            Vector3 newScale = transform.localScale;
            newScale.x *= -1;
            transform.localScale = newScale;
        }

        if (_sfxRollLoop != null)
            _sfxRollLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    private void ResetTurtle()
    {
        canTurtle = true;

        if (_colorTweenID > -1)
            LeanTween.cancel(_colorTweenID);

        LTDescr spriteBlinkTween = LeanTween.color(destructible.entitySprite.gameObject, Color.white, 1.0f);
        _colorTweenID = spriteBlinkTween.id;
    }

    protected override void Flip()
    {
        if (!isBouncing)
            base.Flip();
    }

    public override void DefensiveKnockBack(Vector2 force, Directions toward)
    {
        // In walking form the knockback is plain; when curled, addBounceForce is added and the
        // enemy is marked as bouncing.
        if (!_isTurtled)
            ApplyForce(force, (int)toward);
        else
        {
            isBouncing = true;
            ApplyForce(force + addBounceForce, (int)toward);
        }
    }

    public void DoBounce(Vector3 attackpos, Vector2 weaponKnockForce)
    {
        isBouncing = true;
        // Mass scales the force, and dividing by deltaTime spreads the push over one frame.
        // Example: mass 1, deltaTime 0.02 and weaponKnockForce (1, 1) give x = 50 away from the
        // attack side and y = 50 + 9.81/10/0.02 ≈ 99.05.
        float weightRatio = rigidBody2D.mass;
        float forceDirection = attackpos.x > transform.position.x ? -1 : 1;
        Vector2 KnockForce = weaponKnockForce * (weightRatio / Time.deltaTime);

        KnockForce.x *= forceDirection;
        KnockForce.y -= (Physics2D.gravity.y / 10f / (Time.deltaTime)) * weightRatio;

        rigidBody2D.AddForce(KnockForce);
    }
}
