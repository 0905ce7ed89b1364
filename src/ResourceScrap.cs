/*
 * A scrap pickup that, when collected by a hero, plays its sound, credits one unit of its resource
 * and marks itself used. If the object also carries an AreaOneTimeObject, collection triggers it,
 * records the relic in the current game data when relicID is set, and shows the relic name with
 * the level's scrap progress as a subtitle.
 */
using UnityEngine;

public class ResourceScrap : Resource {

    [RelicID]
    public short relicID;

    #region Protected Methods

    public override void CollectResource(Hero targetHero)
    {
        if (targetHero != null)
        {
            MusicManager.S.PlayShot(sfx_resourceCollect, transform.position);

            GameManager.S.AddResourceAmount(resource, 1);
            var barrier = gameObject.GetComponent<AreaOneTimeObject>();
            if (barrier != null) {
                barrier.GotTriggered();

                DataManager dataManager = DataManager.Instance;
                if (relicID != Relic.noID) {
                    dataManager.currentGameData.OnRelicCollected( relicID );
                    dataManager.SetTmpData();
                }

                string relicDisplayName = dataManager.relicData.GetRelicDisplayName( relicID );
                DisplayScrapProgress( relicDisplayName );
            }

            SetResourceUsed(targetHero);
        }
    }

    protected void DisplayScrapProgress(string relicDisplayName)
    {
        string message = relicDisplayName;

        var levelMgr = LevelManager.S;
        if (levelMgr != null && levelMgr.level != null) {

            // The newline is added only when there is a name, so an empty name yields just the
            // progress text.
            if (!string.IsNullOrEmpty(message)) {
                message += "\n";
            }
            message += levelMgr.level.GetScrapProgressText();
        }

        if (!string.IsNullOrEmpty(message)) {
            MenuManager.S.GetSubtitleUI()
                .FadeInOutTutorialText(message, GameManager.S.scrapNameDisplayTime);
        }
    }

    #endregion
}
