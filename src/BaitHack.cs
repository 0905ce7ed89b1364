using UnityEngine;
using System.Collections;

/// <summary>
/// Component that makes an enemy untargetable for n seconds when it walks into this object's trigger. Must be used in conjunction with DestructibleEnemy's allowHack
/// </summary>
public class BaitHack : MonoBehaviour
{
    /// <summary>
    /// When set, only enemies with isRobot true trigger the bait. Others pass through without using
    /// it up.
    /// </summary>
    public bool isRobotOnly;

    public float hackTime;
    public Collider2D hackTrigger;


    DestructibleEnemy targetEnemy;


    void OnTriggerEnter2D(Collider2D other)
    {
        var enemy = Destructible.TryGetDestructible(other.gameObject) as DestructibleEnemy;

        if (enemy != null)
        {
            // Ignore non-robots if this bait is robot-only
            if (isRobotOnly && !enemy.isRobot)
            {
                return;
            }

            targetEnemy = enemy;

            // Disabled so a second enemy cannot replace targetEnemy, which means one bait hacks
            // one enemy.
            hackTrigger.enabled = false;
            StartCoroutine(HackEnemy());
        }
    }

    // Target enemy is temporarily stunned when hacked
    IEnumerator HackEnemy()
    {
        var enemyScript = targetEnemy.GetEnemyScript();

        enemyScript.StopMovement();
        // The enemy stands still for one second before hackTime starts.
        yield return new WaitForSeconds(1.0f);

        targetEnemy.GetHacked(hackTime);
        enemyScript.ResumeMovement();

        Destroy(gameObject);
    }
}
