/*
 * Heals by healAmount any DestructibleEnemy whose collider on the Enemy layer enters this trigger;
 * everything else is ignored.
 */
using UnityEngine;

public class EnemyHealTrigger : MonoBehaviour
{
	public int healAmount;

    void OnTriggerEnter2D(Collider2D collider)
    {
        GameObject targetObject = collider.gameObject;
		if (targetObject.layer == Layers.Enemy)
        {
            DestructibleEnemy destructibleEnemy = Destructible.TryGetDestructible(targetObject) as DestructibleEnemy;
            if(destructibleEnemy != null)
            {
                destructibleEnemy.IncreaseHealth(healAmount);
            }
        }
    }
}
