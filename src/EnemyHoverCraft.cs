/*
 * Moves a hovercraft enemy sideways by translating its transform each frame. Each listed
 * destructible calls Die when it dies. Die runs only once: it sinks the craft at floatDownSpeed
 * while flashing its sprite. After delayExplodeTime it makes the effector one-way, makes the body
 * dynamic and runs the base death. On entering Die it also unparents heroes standing on it and
 * retags every child collider "Ignore".
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class EnemyHoverCraft : Enemy
{
    public PlatformEffector2D effector;
    protected Coroutine _deathCoroutine;
    public float delayExplodeTime = 2.0f;
    public Vector3 explodeSize = new Vector3(1.3f, 1.3f, 1.0f);
    public float floatDownSpeed = 5.5f;
    public Color flashColor;
    public SpriteRenderer HovercraftSprite;
    protected bool isDecrease = true;
    public Destructible[] destructibles;

    protected override void Start()
    {
        base.Start();
        foreach (Destructible d in destructibles)
        {
            d.SetDeathCallback(Die);
        }
    }

    protected override void UpdateEnemyMovement()
    {
        // Example: speedH 4 at a 0.02 s frame moves 0.08 units toward the facing.
        Vector3 displcement = new Vector3(speedH * (int)direction * Time.deltaTime, 0f , 0f);
        this.transform.Translate(displcement);
    }

    public override void Die()
    {
        if (_deathCoroutine != null)
        {
            // Later calls are ignored once the death sequence has started.
            return;
        }
        _deathCoroutine = StartCoroutine(Death());
        HeroManager.S.UnparentHeroesFromDestroyedObject(transform);
        Collider2D[] childColliders = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D c in childColliders)
        {
            c.gameObject.tag = "Ignore";
        }
    }

    IEnumerator StartFlash()
    {
        float flashFrequency = 0.1f;
        float flashTime = Time.time;
        while (flashFrequency > 0f)
        {
            // t runs from 0 to past 1 over each 0.1 s interval. The colour then swaps direction
            // between white and flashColor.
            float t = (Time.time - flashTime) / flashFrequency;
            if (isDecrease == true)
            {
                HovercraftSprite.color = Color.Lerp(Color.white, flashColor, t);
            }
            else
            {
                HovercraftSprite.color = Color.Lerp(flashColor, Color.white, t);
            }
            yield return null;
            if (t > 1f)
            {
                flashTime = Time.time;
                isDecrease = !isDecrease;
                if (flashFrequency > 0.1f)
                {
                    flashFrequency -= 0.05f;
                }
            }
        }
    }


    IEnumerator  Death()
    {   
        // The craft keeps drifting at speedH while it sinks.
        rigidBody2D.velocity = new Vector2(speedH, -floatDownSpeed);
        StartCoroutine(StartFlash());
        yield return new WaitForSeconds(delayExplodeTime);
        effector.useOneWay = true;
        rigidBody2D.isKinematic = false;
        base.Die();
    }
}
