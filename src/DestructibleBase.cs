/// <summary>
/// A health-based target whose loss ends the game. While it is alive, enemies and enemy weapons
/// entering its trigger, and enemies colliding with it, deal their damage. The first drop to zero
/// health plays the die effect and calls EndGame.
/// </summary>
public class DestructibleBase : DestructibleHealth {

    protected override void OnTriggerEnter2D(UnityEngine.Collider2D collider) {
        var go = collider.gameObject;

        if (go.CompareTag("Enemy") || go.CompareTag("EnemyWeapon")) {

            var enemyDamage = Destructible.TryGetDestructible(go) as DestructibleDamage;
            if (enemyDamage == null)
                return;

            if (!isDie) {
                PlayHitEffect(4);

                // Also kept in dmgTaken, where the shared text and effect helpers read it.
                dmgTaken = enemyDamage.GetDamage();
                TakeDamage(dmgTaken);

                CheckDie();
            }
        }
    }

    protected override void OnCollisionEnter2D(UnityEngine.Collision2D collision) {
        var go = collision.gameObject;

        if (go.CompareTag("Enemy")) {

            var enemyDamage = Destructible.TryGetDestructible(go) as DestructibleDamage;
            if (enemyDamage == null)
                return;

            if (!isDie) {
                PlayHitEffect(4);

                dmgTaken = enemyDamage.GetDamage();
                TakeDamage(dmgTaken);

                CheckDie();
            }
        }
    }

    protected override void CheckDie() {
        // The isDie flag makes this run once, so later hits do not call EndGame again.
        if (health.currHP <= 0 && !isDie) {
            isDie = true;

            PlayDieEffect(1f);

            GameManager.S.EndGame("Base was destroyed", true);
        }
    }
}
