/*
 * Lets an enemy stop and grind through health-bearing obstacles it touches. Enter and stay
 * triggers add each DestructibleHealth to drillObstacles and start one DrillCoroutine if none is
 * running, and exit removes it. The coroutine halts the enemy, hits every listed obstacle with
 * this weapon each tick, and resumes movement once the list is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// A destructible that lets an enemy drill through obstacles with health.
/// </summary>
public class DestructibleEnemyDrill : DestructibleWeapon
{
    /// <summary> A reference to the <Enemy> that drills with this destructible</summary>
    public Enemy drillEnemy;
    /// <summary> How long between the ticks of damage dealt to the <DestructibleHealth> obstacles</summary>
    public float drillFrequency = 0.5f;

    /// <summary>
    /// Non-null exactly while DrillCoroutine is running; the trigger handlers check it so only one
    /// drilling loop runs at a time.
    /// </summary>
    private Coroutine _drillCoroutine;
    private List<DestructibleHealth> drillObstacles = new List<DestructibleHealth>();

    protected IEnumerator DrillCoroutine()
    {
        drillEnemy.StopMovement();
        while (drillObstacles.Count > 0)
        {
            // The first pass runs as soon as StartCoroutine is called, so contact damages at once;
            // with drillFrequency 0.5, ticks fall at 0, 0.5 and 1.0 seconds.
            int count = drillObstacles.Count;
            for(int i = 0; i < count; i++)
            {
                DestructibleHealth drillObstacle = drillObstacles[i];
                drillObstacle.GotTriggerin(this); 
            }
            yield return new WaitForSeconds(drillFrequency);
            // Dead or destroyed obstacles are pruned only after the wait, so an obstacle killed on
            // a tick keeps the enemy stopped until the next check.
            drillObstacles.RemoveAll((DestructibleHealth obstacle) =>
                obstacle == null || obstacle.health.currHP == 0);
        }
        _drillCoroutine = null;
        drillEnemy.ResumeMovement();
    }

    // Enemy collisions only get recognized in TriggerStay, if the enemy walks into the object.
    private void OnTriggerStay2D(Collider2D coll)
    {
        // Same steps as OnTriggerEnter2D; the Contains check keeps repeated stay calls from
        // listing an obstacle twice.
        DestructibleHealth destructibleHealth = Destructible.TryGetDestructible(coll.gameObject) as DestructibleHealth;
        if (destructibleHealth != null && !drillObstacles.Contains(destructibleHealth))
        {
            drillObstacles.Add(destructibleHealth);
            if (_drillCoroutine == null)
            {
                _drillCoroutine = StartCoroutine(DrillCoroutine());
                drillEnemy.StopMovement();
            }
        }
    }

    protected override void OnTriggerEnter2D(Collider2D coll)
    {
        base.OnTriggerEnter2D(coll);
        DestructibleHealth destructibleHealth = Destructible.TryGetDestructible(coll.gameObject) as DestructibleHealth;
        if (destructibleHealth != null && !drillObstacles.Contains(destructibleHealth))
        {
            drillObstacles.Add(destructibleHealth);
            if (_drillCoroutine == null)
            {
                _drillCoroutine = StartCoroutine(DrillCoroutine());
                drillEnemy.StopMovement();
            }
        }
    }

    protected override void OnTriggerExit2D(Collider2D coll)
    {
        base.OnTriggerExit2D(coll);
        DestructibleHealth destructibleHealth = Destructible.TryGetDestructible(coll.gameObject) as DestructibleHealth;
        if (destructibleHealth != null && drillObstacles.Contains(destructibleHealth))
        {
            drillObstacles.Remove(destructibleHealth);
        }
    }

}
