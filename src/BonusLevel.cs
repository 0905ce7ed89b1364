/*
 * A level that resolves its bonus-level data when it starts. It reuses the data the game manager
 * already holds, or looks it up by bonusLevelKey and hands the result back to the manager. It ends
 * the game with a faint message when the heroes faint.
 */
using UnityEngine;

public class BonusLevel : Level
{
    public AreaLevelData.BonusLevelKey bonusLevelKey;
    
    private AreaLevelData.BonusLevelData _bonusLevelData;
    
    protected override void Start ()
    {
        var gm = GameManager.S;

        _bonusLevelData = gm.bonusLevelData;
        if (_bonusLevelData == null)
        {
            _bonusLevelData = DataManager.Instance.areaLevelData.GetBonusLevelData(bonusLevelKey);
            if (_bonusLevelData == null)
            {
                Debug.LogWarning($"{name}: no data exists for bonusLevelKey {bonusLevelKey}");
            }
            // This is stored even when the lookup returned null, so a later start finds null again
            // and repeats the lookup.
            gm.SetBonusLevelData(_bonusLevelData);
        }

        // Subscribed here and removed in OnDestroy, so the handler does not outlive this level.
        HeroManager.S.HeroesFaintedEvent += OnHeroesFainted;
        
        base.Start();
    }

    private void OnDestroy ()
    {
        HeroManager.S.HeroesFaintedEvent -= OnHeroesFainted;
    }

    private void OnHeroesFainted (Hero sourceHero)
    {
        gameManager.EndGame(sourceHero.heroData.displayName + " fainted...", true);
    }
}
