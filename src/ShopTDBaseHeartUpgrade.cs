/*
 * Shop item that raises the saved TD base heart count by one on purchase, sets the top bar's tower
 * health to the new count, and then lets the base class record the purchase. The name comes from
 * the localized text ID, with the fixed display name as fallback.
 */
using UnityEngine;

public class ShopTDBaseHeartUpgrade : ShopItem 
{
    [HideInInspector]
    public string displayName = "TD Base Heart Upgrade";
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
        currentGameData.tdBaseHearts++;
        TopBarUI tobBarUI = MenuManager.S.GetTopBarUI();
        // Passing the count as both current and maximum refills health to the new total, so 3
        // hearts become 4 of 4.
        tobBarUI.towerHealth.SetTowerHealth(currentGameData.tdBaseHearts, currentGameData.tdBaseHearts);
        base.Purchase(currentGameData);
    }

}
