/*
 * Shop item that grows the saved wallet size by walletSizeIncrease on purchase, logs the new size,
 * refreshes the top bar's resources panel when a top bar exists, and then lets the base class
 * record the item ID as purchased. The name and description resolve through localized text IDs.
 */
using UnityEngine;

public class ShopWalletUpgrade : ShopItem 
{
    [HideInInspector]
    public string displayName = "Wallet Upgrade";
    [LocalizedTextID]
    public string nameTextID;
    [LocalizedTextID]
    public string descriptionTextID;

    public Sprite sprite;

    public int walletSizeIncrease = 1;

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
        // Each purchase adds the configured step, 1 by default, so a size of 5 becomes 6.
        currentGameData.walletSize += walletSizeIncrease;
        GUIDebugMenuManager.LogColor("green", "Increasing wallet size by " + walletSizeIncrease + ", new size is " + currentGameData.walletSize);

        TopBarUI topBarUI =  MenuManager.S.topBar;
        // The panel refresh is skipped when no top bar exists, and the purchase still goes
        // through.
        if(topBarUI != null)
        {
            topBarUI.UpdateResourcesPanel();
        }

        base.Purchase(currentGameData);
    }
}
