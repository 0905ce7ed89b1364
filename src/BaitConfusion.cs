using UnityEngine;

/// <summary>
/// Component that reverses the direction of an enemy that walks into it
/// </summary>
public class BaitConfusion : MonoBehaviour
{
    // Called when another collider enters this object's trigger
    void OnTriggerEnter2D(Collider2D other)
    {
        // Colliders that are not enemies are ignored, and the bait stays.
        var enemy = Destructible.TryGetDestructible(other.gameObject) as DestructibleEnemy;

        if (enemy != null)
        {
            var script = enemy.GetEnemyScript();

            // Turns the enemy around once, then the bait is destroyed.
            Directions dir = DirectionUtil.Flip(script.direction);
            script.SetDirection(dir);

            // Destroy after contact
            Destroy(gameObject);
        }
    }
}
