/*
 * A thrown grenade whose hit spawns a hit particle and sound, then lights a flame particle and a
 * flame trigger that outlast it for flameExistTime seconds. If the grenade hits an enemy, the
 * enemy's transform is recorded so the flame is parented to it. WaitAndDestroy suppresses
 * explosions until a timed detonation, which forces one final explosion. Inside wind fields, a
 * coroutine overwrites the rigidbody velocity every frame from the summed field forces plus any
 * tornado speed, and entering a field also nudges the grenade into line with it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FlameGrenade : DestructibleWeapon, IWindEffect
{

    public float flameExistTime = 5.0f;
    public GameObject flameParticle;
    public Collider2D flameTrigger;

    /// <summary>
    /// Cleared by WaitAndDestroy and set again only when its delayed detonation fires;
    /// PlayHitEffect does nothing while this is false.
    /// </summary>
    bool isAbleToExplode = true;
    protected List<WindField> windFields = new List<WindField>();

    protected Rigidbody2D rigidBody2D;
    protected float inTornadoSpeed;
    /// <summary>
    /// Parent for the flame particle; it stays null unless an Enemy-layer object was hit, in which
    /// case the flame is moved to the scene root instead.
    /// </summary>
    protected Transform fireAttachTransform;

    protected override void Start() {
        base.Start();

        rigidBody2D = gameObject.GetComponent<Rigidbody2D>();
    }

    protected override void OnTriggerEnter2D (Collider2D collider)
    {
        GameObject go = collider.gameObject;        

        if (go.layer == Layers.Ground) {
            if (isDestroyByGround) {
                HitGround(go);
            } else {
                // Without ground destruction, the grenade still ignites where it lands.
                PlayHitEffect(0.5f, MusicManager.S.GetImpactAttackMaterial(go.tag));
            }
            return;
        }
        else if (go.layer == Layers.Environment)
        {
            IInteractive inter = go.GetComponent<IInteractive>();
            if (inter != null)
            {
                PlayHitEffect(0.5f, MusicManager.S.GetImpactAttackMaterial(go.tag));
                inter.GotTriggerin(this);
            }

            if (isDestroyByGround && !collider.isTrigger)
                HitGround(go);
        }
        else
        {
            Destructible dest = Destructible.TryGetDestructible(go);
            if (dest != null)
            {
                if (go.layer == Layers.Enemy)
                {
                    fireAttachTransform = go.transform;
                }

                PlayHitEffect(0.5f, MusicManager.S.GetImpactAttackMaterial(go.tag));
                if (dest != null)
                {
                    dest.GotTriggerin(this);
                }

                // Unlike destroyWhenHit, the last counted hit destroys at once rather than through
                // a 0.01 s Invoke; a hitTimes of 0 is never counted down, meaning no limit.
                if (destroyWhenHit)
                    Invoke("DestroyObject", 0.01f);
                else if (hitTimes != 0)
                {
                    hitTimes--;
                    if (hitTimes == 0)
                        DestroyObject();
                }
            }
        }
    }
    protected override void PlayHitEffect(float time, ImpactAttackMaterial hitMaterial) {
        if (isAbleToExplode == true)
        {
            // Only the x offset is multiplied by the world scale, so the hit point mirrors with
            // facing: an offset of (0.3, 0.2) at lossyScale.x -1 becomes (-0.3, 0.2).
            Vector2 dirShift = hitLocOffset;
            dirShift.x = dirShift.x * transform.lossyScale.x;
            Vector3 loc = transform.position + (Vector3)dirShift;

            PoolManager.S.TryPlayPooledEffect(hitParticle, loc, -1.0f);
            TryPlayHitSoundEffect(hitMaterial, loc);

            flameParticle.SetActive(true);
            // Taking the flame off the grenade lets it survive the grenade's destruction; it is
            // removed separately after flameExistTime.
            flameParticle.transform.parent = fireAttachTransform;

            flameTrigger.enabled = true;
            Destroy(flameParticle, flameExistTime);
        }
    }

    public override void WaitAndDestroy(float waitTime)
    {
        StartCoroutine(DelayDestroy(waitTime));
        isAbleToExplode = false;
    }

    protected IEnumerator DelayDestroy(float waitTime)
    {
        // Hits during the wait reach PlayHitEffect with isAbleToExplode false and are ignored; the
        // flag is restored just before the forced GeneralHard explosion.
        yield return new WaitForSeconds(waitTime);
        isAbleToExplode = true;
        PlayHitEffect(0.5f, ImpactAttackMaterial.GeneralHard);
        DestroyObject();
    }

    protected virtual IEnumerator MoveInWindField()
    {
        while (windFields.Count > 0)
        {
            yield return null;

            // Forces are rebuilt from zero each frame and assigned straight to velocity, so
            // gravity and earlier momentum are replaced while any field remains.
            float horizonWindForce = 0;
            float verticalWindForce = 0;
            Vector3 currPos = transform.position;
            foreach (WindField windField in windFields)
            {
                Vector2 forceAtCurrPos = windField.GetWindForceAtCurrPos(currPos);
                if (windField.windDirection == Directions.LEFT)
                {
                    horizonWindForce += forceAtCurrPos.x;

                    // A LEFT field adds inTornadoSpeed only when it is positive, and a RIGHT field
                    // subtracts it only when it is negative. With force x 4 and inTornadoSpeed 2,
                    // a LEFT field gives 6; with -2, it gives 4.
                    if (inTornadoSpeed > 0.0f)
                    {
                        horizonWindForce += inTornadoSpeed;
                    }
                }
                else if (windField.windDirection == Directions.RIGHT)
                {
                    horizonWindForce -= forceAtCurrPos.x;

                    if (inTornadoSpeed < 0.0f)
                    {
                        horizonWindForce -= inTornadoSpeed;
                    }
                }
                else if (windField.windDirection == Directions.UP)
                {
                    verticalWindForce += forceAtCurrPos.y;
                }
                else if (windField.windDirection == Directions.DOWN)
                {
                    verticalWindForce -= forceAtCurrPos.y;
                }
            }

            rigidBody2D.velocity = new Vector2(horizonWindForce, verticalWindForce);
        }
    }

    public void EnterWindField(WindField enterWindField)
    {
        windFields.Add(enterWindField);
        // StopCoroutine with a name only stops coroutines started by that name, so both calls use
        // the string form; restarting keeps a single loop running over the updated list.
        StopCoroutine("MoveInWindField");
        StartCoroutine("MoveInWindField");      

        StartCoroutine(TweakPosition(enterWindField));
    }

    public void ExitWindField(WindField exitWindField)
    {
        // When the last field leaves, the loop stops and the velocity it last set stays on the
        // rigidbody.
        StopCoroutine("MoveInWindField");
        windFields.Remove(exitWindField);
        if (windFields.Count > 0)
        {
            StartCoroutine("MoveInWindField");
        }
    }

    IEnumerator TweakPosition(WindField enterWindField)
    {
        float startTime = Time.time;
        float tweakDuration = 0.5f;
        float tweakLength = 0.0f;

        if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT)
        {
            // The offset to fieldStart is wrapped into (-0.5, 0.5) by one unit. For example,
            // fieldStart y 3.8 and grenade y 3.0 give 0.8, which wraps to -0.2, so the grenade
            // moves down 0.2 and ends a whole unit from fieldStart.
            tweakLength = enterWindField.fieldStart.position.y - transform.position.y;
            if (tweakLength >= 0.5f)
            {
                tweakLength -= 1.0f;
            }
            else if(tweakLength <= -0.5f)
            {
                tweakLength += 1.0f;
            }
        }
        else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN)
        {
            tweakLength = enterWindField.fieldStart.position.x - transform.position.x;
            if (tweakLength >= 0.5f)
            {
                tweakLength -= 1.0f;
            }
            else if (tweakLength <= -0.5f)
            {
                tweakLength += 1.0f;
            }
        }

        while (Time.time - startTime < tweakDuration)
        {
            yield return null;

            if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT)
            {
                // Moves tweakLength/tweakDuration per second, so over the 0.5 s the shift totals
                // about tweakLength, give or take one frame's step.
                transform.position = transform.position + new Vector3(0, tweakLength / tweakDuration * Time.deltaTime, 0);
            }
            else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN)
            {
                transform.position = transform.position + new Vector3(tweakLength / tweakDuration * Time.deltaTime, 0, 0);

            }
        }
    }

    public void EnterTornado(TornadoField tornado)
    {
        rigidBody2D.velocity = new Vector2((int)tornado.toward * tornado.tornadoSpeed, 0);
        // Kept so MoveInWindField can add it to the wind velocity until ExitTornado clears it.
        inTornadoSpeed = (int)tornado.toward * tornado.tornadoSpeed;
    }

    public void ExitTornado(TornadoField tornado)
    {
        inTornadoSpeed = 0.0f;
    }
}
