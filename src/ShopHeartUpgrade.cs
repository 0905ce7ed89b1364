/*
 * Shop item that adds one heart to the saved total on purchase and refreshes shared hero health
 * before the base class records the purchase. Its name comes from the localized text ID, or from
 * the fixed display name when no ID is set.
 */
using UnityEngine;

public class ShopHeartUpgrade : ShopItem 
{
    [HideInInspector]
    public string displayName = "Heart Upgrade";
    [LocalizedTextID]
    public string nameTextID;
    [LocalizedTextID]
    public string descriptionTextID;

    public Sprite sprite;

    public override string GetEditorName()
    {
        return displayName;
    }

    public override string GetDisplayName()
    {
        if(string.IsNullOrEmpty(nameTextID))
            return displayName;

        return DialogController.S.GetLocalizedText(nameTextID);
    }

    public override string GetDescription()
    {
        return DialogController.S.GetLocalizedText(descriptionTextID);
    }

    public override Sprite GetSprite()
    {
        return sprite;
    }

    public override void Purchase(GameData currentGameData)
    {
        currentGameData.totalHearts++;
        HeroManager.S.RefreshSharedHealth();
        base.Purchase(currentGameData);
    }

}
