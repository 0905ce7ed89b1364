/*
 * A 2D trigger that ends the level when an accepted collider enters it. The collider must be on an
 * accepted layer. It must also pass a target-type filter, or a hero filter when no target type is
 * set. A Win finishes the active enemy level's tower defense if there is one, otherwise it beats
 * the game and shows results. A Loss ends the game with lossReason.
 */
using UnityEngine;

public class EndLevelTrigger : MonoBehaviour
{
    public LayerMask acceptedLayers;

    [Tooltip("Must have Hero component with this heroType")]
    public HeroTypes lockHeroType = HeroTypes.NONE;

    [Tooltip("Must have Targetable component with this targetType")]
    public ViewFieldTargetType lockTargetType = ViewFieldTargetType.None;

    public EndGameType endGameType = EndGameType.Win;
    public string lossReason = "endGameType is Loss";

    private void OnTriggerEnter2D (Collider2D other)
    {
        // Turns the layer index into a bit and tests it against the mask. For example, layer 8
        // becomes 256 and passes only if bit 8 of acceptedLayers is set.
        if ((1 << other.gameObject.layer & acceptedLayers) == 0)
        {
            return;
        }

        // A target-type lock replaces the hero checks completely, so colliders that are not heroes
        // can pass.
        if (lockTargetType != ViewFieldTargetType.None)
        {
            var targetable = other.GetComponent<Targetable>();
            if (targetable == null)
            {
                return;
            }
            if (targetable.targetType != lockTargetType)
            {
                Debug.Log($"{gameObject.name}: ignoring trigger; {other.name} is {targetable.targetType}, expected {lockTargetType}");
                return;
            }
        }
        else
        {
            var otherHero = other.GetComponent<Hero>();
            if (otherHero == null)
            {
                return;
            }

            var type = otherHero.GetHeroType();
            if (lockHeroType != HeroTypes.NONE && type != lockHeroType)
            {
                Debug.Log($"{gameObject.name}: ignoring trigger; {otherHero.name} is {type}, expected {lockHeroType}");
                return;
            }
            // Without a hero-type lock, NPC heroes are rejected. With a lock, an NPC of that type
            // still passes.
            if (lockHeroType == HeroTypes.NONE && otherHero.isNPC)
            {
                Debug.Log($"{gameObject.name}: ignoring trigger; {otherHero.name} is NPC");
                return;
            }
        }

        Debug.Log("<color=green>" + name + " activated by " + other.name + "</color>");

        GameManager gm = GameManager.S;
        if (endGameType == EndGameType.Win)
        {
            var enemyLevelManager = EnemyLevelManager.S;
            if (enemyLevelManager != null && enemyLevelManager.enemyLevel != null)
            {
                enemyLevelManager.enemyLevel.FinishTowerDefense();
            }
            else
            {
                gm.BeatGame();
                gm.FadeOutAndShowResults();
            }
        }
        else if (endGameType == EndGameType.Loss)
        {
            gm.EndGame(lossReason, true);
        }
    }
}
