/*
 * Turns an energy crystal into a chain-reacting explosive. Only an explodable pebble enemy sets it
 * off, whether it hits directly or through a hazard's linked enemy. DoInteractive raises
 * PreExplodeEvent, pulses the visual and turns it red, then schedules TriggerAdjacentCrystals and
 * Explode by name through Invoke. Neighbouring crystals found around the collider bounds are set
 * off in turn, and the isBeenInteractive guard stops the chain from looping back.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

public class InteractiveEnergyCrystal : Interactive
{
    public event Action PreExplodeEvent;
    public Transform visual;
    public Transform[] crystalBreakPosition;
    public GameObject explodeEffect;
    public float explodeSize = 1.75f;
    public float explosionDelay = 3.5f;
    public float triggerAdjacentDelay = 0.5f;
    public float fadeDuration = 0.5f;
    [FMODUnity.EventRef] public string sfxActivate = "event:/prop/energicrystal_activate";
    [FMODUnity.EventRef] public string sfxExplode = "event:/prop/energicrystal_explode";

    /// <summary>
    /// Replaces the base layer and weapon test entirely; every other damage source is ignored.
    /// </summary>
    public override void GotTriggerin(DestructibleDamage collisionDestruct)
    {
        Enemy enemy = null;
        DestructibleEnemy destructibleEnemy = collisionDestruct as DestructibleEnemy;
        if (destructibleEnemy != null)
        {
            enemy = destructibleEnemy.currentEnemy;
        }
        else
        {
            DestructibleHazard destructibleHazard = collisionDestruct as DestructibleHazard;
            if (destructibleHazard != null && destructibleHazard.linkedEnemy != null)
            {
                enemy = destructibleHazard.linkedEnemy.currentEnemy;
            }
        }
        EnemyMechPebbleExplodable pebbleExplodable = enemy as EnemyMechPebbleExplodable;
        if (pebbleExplodable != null && pebbleExplodable.isExplodable)
        {
            DoInteractive();
        }
    }

    protected override void DoInteractive()
    {
        // Neighbours call back into this method, so the guard turns repeat calls into no-ops and
        // lets the chain end.
        if (isBeenInteractive)
            return;
        isBeenInteractive = true;

        if (PreExplodeEvent != null)
            PreExplodeEvent();

        if (visual == null)
            visual = transform;

        Vector3 oldScale = visual.localScale;
        // The z scale is set to 1 rather than scaled; for example, explodeSize 1.75 on a 2 by 2
        // visual targets 3.5 by 3.5 and ping-pongs on a 0.8 s tween.
        Vector3 newScale = new Vector3(explodeSize * oldScale.x, explodeSize * oldScale.y, 1f);
        LTDescr tween = LeanTween.scale(visual.gameObject, newScale, 0.8f);
        tween.setLoopPingPong();
        LeanTween.color(visual.gameObject, Color.red, 1f);

        MusicManager.S.PlayShot(sfxActivate, transform.position);
        
        // With the defaults, neighbours are lit at 0.5 s and this crystal explodes at 3.5 s; the
        // Invoke strings must match the method names.
        Invoke("TriggerAdjacentCrystals", triggerAdjacentDelay);
        Invoke("Explode", explosionDelay);
    }

    public void ExternalInteractive()
    {
        DoInteractive();
    }

    protected void TriggerAdjacentCrystals()
    {
        // The bounds are widened by 0.5 on each side, so crystals that only sit close, without
        // overlapping, are still found.
        const float epsilon = 0.5f;
        Vector2 offset = Vector2.one * epsilon;
        Bounds bounds = GetComponent<Collider2D>().bounds;
        Collider2D[] results;
        int numCols;
        // Only the first numCols entries of results are valid for this query.
        Singleton<DamageManager>.Instance.GetOverlapAreaResults((Vector2)bounds.min - offset, (Vector2)bounds.max + offset, interactiveLayer, out results, out numCols);
        for (int i = 0; i < numCols; i++)
        {
            InteractiveEnergyCrystal crystal = results[i].GetComponent<InteractiveEnergyCrystal>();
            if (crystal != null)
                crystal.ExternalInteractive();
        }
    }

    public void Explode()
    {
        PoolManager pm = PoolManager.S;
        // Plays one effect per break position, or a single effect at the crystal itself when none
        // are set.
        if (crystalBreakPosition.Length > 0)
        {
            foreach (Transform t in crystalBreakPosition)
            {
                pm.TryPlayPooledEffect(explodeEffect, t.position);
            }
        }
        else
        {
            pm.TryPlayPooledEffect(explodeEffect, transform.position);
        }
        
        MusicManager.S.PlayShot(sfxExplode, transform.position);
        
        LeanTween.alpha(gameObject, 0f, fadeDuration);
        // Destruction waits fadeDuration so the alpha fade can finish first.
        Destroy(gameObject, fadeDuration);
    }
}
