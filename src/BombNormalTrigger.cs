/*
 * A destructible bomb that wind fields and tornadoes can push. It explodes by detaching and
 * enabling a separate collider for a tenth of a second. While the bomb is inside any wind field,
 * one coroutine sets its velocity each frame from the summed field forces. Each field entry also
 * nudges the bomb toward the field's start line. DelayDestroy blocks explosions until its wait
 * ends, then explodes the bomb and destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BombNormalTrigger : DestructibleWeapon, ITornadoEffect, IWindEffect
{
    public Collider2D explodeCollider;
    protected Rigidbody2D rigidBody2D;
    protected float inTornadoSpeed;
    protected Coroutine _windFieldCoroutine;
    protected bool isAbleToExplode = true;
	protected List<WindField> windFields = new List<WindField>();

    protected override void Start()
    {
        base.Start();

        // The rigidbody is read from weaponRoot, not from this object, and is null if the root has
        // none.
        rigidBody2D = weaponRoot.gameObject.GetComponent<Rigidbody2D>();
    }

    protected override void PlayHitEffect(float time, ImpactAttackMaterial hitMaterial)
    {
        // While isAbleToExplode is false, hits show no effect and leave the explode collider in
        // place.
        if (!isAbleToExplode)
        {
            return;
        }

        // Only x is scaled by lossyScale, so the offset mirrors with the bomb's facing; y is used
        // as authored.
        Vector2 offsetPos = hitLocOffset;
        offsetPos.x *= transform.lossyScale.x;

        Vector3 hitPos = transform.position + (Vector3)offsetPos;
        PoolManager.S.TryPlayPooledEffect(hitParticle, hitPos);
        TryPlayHitSoundEffect(hitMaterial, hitPos);

        if (explodeCollider != null && explodeCollider.gameObject != null)
        {
            // Unparenting lets the explode collider outlive the bomb's own destruction for its 0.1
            // s lifetime.
            explodeCollider.transform.parent = null;
            explodeCollider.enabled = true;
            Destroy(explodeCollider.gameObject, 0.1f);
        }
    }

    protected virtual IEnumerator MoveInWindField()
    {
        while (windFields.Count > 0)
        {
            yield return null;
            Vector3 currPos = transform.position;
            Vector2 windForceAtCurrPos = Vector2.zero;
            foreach (WindField windField in windFields)
            {
                windForceAtCurrPos += windField.GetWindForceAtCurrPos(currPos);
                if (windField.windDirection == Directions.LEFT)
                {
                    if (inTornadoSpeed > 0)
                    {
                        windForceAtCurrPos.x += inTornadoSpeed;
                    }
                }
                else if (windField.windDirection == Directions.RIGHT)
                {
                    if (inTornadoSpeed < 0)
                    {
                        windForceAtCurrPos.x -= inTornadoSpeed;
                    }
                }
            }
            // Velocity is overwritten each frame rather than added to, so it equals the summed
            // wind force for that frame.
            rigidBody2D.velocity = windForceAtCurrPos;
        }
        // Reached only if the list empties between frames; ExitWindField normally stops the
        // coroutine first.
        _windFieldCoroutine = null;
    }

    public void EnterWindField(WindField enterWindField)
    {
        // A field entered twice is listed twice, and its force counts twice until both entries are
        // removed.
        windFields.Add(enterWindField);
        if (_windFieldCoroutine == null)
        {
            _windFieldCoroutine = StartCoroutine(MoveInWindField());
        }
        StartCoroutine(TweakPosition(enterWindField));
    }

    public void ExitWindField(WindField exitWindField)
    {
        windFields.Remove(exitWindField);
        if (windFields.Count == 0)
        {
            // Stopping here ends the per-frame updates at once, leaving the last wind velocity on
            // the rigidbody.
            StopCoroutine(_windFieldCoroutine);
            _windFieldCoroutine = null;
        }
    }

    /// <summary>
    /// The bomb cannot explode during the wait, and afterwards it explodes and is destroyed.
    /// </summary>
    public override void WaitAndDestroy(float waitTime)
    {
        StartCoroutine(DelayDestroy(waitTime));
    }

    protected IEnumerator DelayDestroy(float waitTime)
    {
        isAbleToExplode = false;
        yield return new WaitForSeconds(waitTime);
        isAbleToExplode = true;
        PlayHitEffect(0.5f, ImpactAttackMaterial.GeneralHard);
        DestroyObject();
    }

    private IEnumerator TweakPosition(WindField enterWindField)
    {
        float startTime = Time.time;
        float tweakDuration = 0.5f;
        float tweakLength= 0;

        if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT)
        {
            // For horizontal wind the bomb moves vertically toward the field's start y. A gap of
            // at least 0.5 either way is shortened by one unit, so 2.3 becomes 1.3, while a gap
            // under 0.5 is kept whole.
            tweakLength = enterWindField.fieldStart.position.y - transform.position.y;
            if (tweakLength >= 0.5f)
            {
                tweakLength--;
            }
            else if (tweakLength <= -0.5f)
            {
                tweakLength++;
            }
        }
        else if(enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN)
        {
            tweakLength = enterWindField.fieldStart.position.x - transform.position.x;
            if (tweakLength >= 0.5f)
            {
                tweakLength--;
            }
            else if (tweakLength <= -0.5f)
            {
                tweakLength++;
            }
        }

        // The offset is spread over 0.5 s as a per-frame delta, so the total distance moved
        // depends slightly on frame timing at the end.
        while (Time.time - startTime < tweakDuration)
        {
            yield return null;
            if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT)
            {
                transform.position += new Vector3(0, tweakLength / tweakDuration * Time.deltaTime, 0);
            }
            else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN)
            {
                transform.position += new Vector3(tweakLength / tweakDuration * Time.deltaTime, 0,  0);
            }
        }
    }

    public void EnterTornado(TornadoField tornado)
    {
        // toward is cast to int and used as the sign of the tornado speed, and the same signed
        // value is kept for the wind coroutine.
        rigidBody2D.velocity = new Vector2((int)tornado.toward * tornado.tornadoSpeed, 0);
        inTornadoSpeed = (int)tornado.toward * tornado.tornadoSpeed;
    }

    public void ExitTornado(TornadoField tornado)
    {
        inTornadoSpeed = 0f;
    }
}
