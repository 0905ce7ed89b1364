using UnityEngine;

/// <summary>
/// Shock snare: the shock weapon on it (DestructibleWeaponShock) calls Attack for each enemy it
/// hits, and a built snare stuns that enemy.
/// </summary>
public class TrapShock : Trap
{
    public float stunTime = 1f;

    public void Attack(GameObject target)
    {
        if (_state != BuildableState.Built) {
            return;
        }
        DestructibleEnemy destructibleEnemy = Destructible.TryGetDestructible(target) as DestructibleEnemy;
        Enemy enemy = destructibleEnemy != null ? destructibleEnemy.GetEnemyScript() : target.GetComponentInParent<Enemy>();
        if (enemy != null) {
            enemy.GetStun(stunTime);
        }
    }
}
