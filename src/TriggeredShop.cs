/*
 * Runs a shop trigger that can hold the shop back until a tutorial conversation has played. When
 * the component is enabled it picks the first tutorial whose conversation is unplayed and whose
 * item exists, is not owned and is unlocked, and it stores that tutorial's index in
 * _currTutorialIdx. While the index is set, interacting and the instruct sprite are blocked.
 * Entering or exiting the trigger, whichever the tutorial's event names, starts the tutorial
 * conversation and clears the index. Otherwise DoTrigger opens the shop UI with a conversation
 * chosen by level range.
 */
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TriggeredShop : TriggeredObject
{
    [ShopID]
    public short shopID;

    [ConversationID]
    public int conversationID = 30; // fallback

    [Serializable]
    public class ShopConversation
    {
        public VisibilityRange levelRange;
        [ConversationID]
        public int conversationID = 30;
    }

    public List<ShopConversation> conversationOverrides; // first visible entry in list is used

    /// <summary>
    /// Override to specify a tutorial conversation to play when the item is unlocked,
    /// but the player hasn't yet bought it.
    /// Conversation will be played on the specified trigger event.
    /// </summary>
    [Serializable]
    public class ShopTutorial
    {
        [ShopItemID]
        public short itemID;
        [ConversationID]
        public int conversationID;
        /// <summary>
        /// Selects whether HeroTriggerIn or HeroTriggerExit starts this tutorial.
        /// </summary>
        public DialogueTriggerEvent trigger = DialogueTriggerEvent.OnTriggerEnter;
    }

    public List<ShopTutorial> tutorials;

    /// <summary>
    /// -1 means no tutorial is pending; any other value indexes tutorials. It is set only in
    /// OnEnable and cleared once the tutorial conversation starts.
    /// </summary>
    private int _currTutorialIdx = -1;

    private void OnEnable()
    {
        DataManager dataManager = DataManager.Instance;
        // When there are no tutorials, or no game data is loaded, the index is left untouched.
        int numTutorails = tutorials.Count;

        if (numTutorails > 0 && dataManager.currentGameData != null)
        {
            GameData gameData = dataManager.currentGameData;
            List<Shop> shops = dataManager.shopData.shops;

            for (int i = 0; i < numTutorails; i++)
            {
                ShopTutorial tutorial = tutorials[i];
                if (DialogController.S.HasConversationBeenPlayed(tutorial.conversationID))
                {
                    Debug.Log(name + " ignore tutorial for itemID " + tutorial.itemID + " (already played conversation)");
                    continue;
                }

                ShopItem shopItem = null;
                // Every shop in shopData is searched, not only shopID, and the first shop holding
                // the item wins.
                foreach (Shop shop in shops)
                {
                    shopItem = shop.itemsForSale.Find(item => item.id == tutorial.itemID);
                    if (shopItem != null) break;
                }
                if (shopItem == null)
                {
                    Debug.LogError(name + " tutorial itemID " + tutorial.itemID + " not found");
                    continue;
                }

                if (gameData.IsShopItemAlreadyOwned(shopItem))
                {
                    Debug.Log(name + " ignore tutorial for " + shopItem.GetDisplayName() + " (player already has it)");
                    continue;
                }

                if (gameData.IsShopItemLocked(shopItem))
                {
                    Debug.Log(name + " ignore tutorial for " + shopItem.GetDisplayName() + " (not unlocked yet)");
                    continue;
                }

                // new tutorial
                _currTutorialIdx = i;
                Debug.Log(name + " has tutorial for " + shopItem.GetDisplayName());
                break; // just use the first valid entry
            }
        }
    }

    public override void HeroTriggerIn(Hero targetHero)
    {
        // While a tutorial is pending, base entry handling is skipped entirely, so an
        // OnTriggerExit tutorial keeps the shop unusable until the hero leaves and the tutorial
        // plays.
        if (_currTutorialIdx > -1)
        {
            // tutorial iems so tut has to be played before entering
            ShopTutorial tutorial = tutorials[_currTutorialIdx];
            if (tutorial.trigger == DialogueTriggerEvent.OnTriggerEnter)
            {
                DialogController.S.TryStartConversation(tutorial.conversationID);
                _currTutorialIdx = -1;
            }
        }
        else if (!DialogController.S.IsConversationActive())
        {
            base.HeroTriggerIn(targetHero);
        }
    }

    public override void HeroTriggerExit(Hero targetHero)
    {
        if (_currTutorialIdx > -1)
        {
            ShopTutorial tutorial = tutorials[_currTutorialIdx];
            if (tutorial.trigger == DialogueTriggerEvent.OnTriggerExit)
            {
                DialogController.S.TryStartConversation(tutorial.conversationID);
                _currTutorialIdx = -1;
            }
        }
        // Base exit handling runs whether or not a tutorial is pending.
        base.HeroTriggerExit(targetHero);
    }

    public override void DoTrigger()
    {
        // Blocked until any pending tutorial has started and cleared the index.
        if (DialogController.S.IsConversationActive() || _currTutorialIdx > -1) return;

        base.DoTrigger();

        MenuManager menuManager = MenuManager.S;
        GameObject shopMenuGO = menuManager.GetMenuGO(MenuType.Shop);
        shopMenuGO.SetActive(false);

        // Example: with overrides [A, B] where only B's levelRange is visible, B's ID is used;
        // when none is visible, this field's value (30 by default) is used.
        int conversationID = this.conversationID; // fallback
        if (conversationOverrides.Count > 0)
        {
            GameData gameData = DataManager.Instance.currentGameData;
            foreach (ShopConversation conversationOverride in conversationOverrides)
            {
                if (conversationOverride.levelRange.IsVisible(gameData))
                {
                    conversationID = conversationOverride.conversationID;
                    break;
                }
            }
        }

        ShopUI ui = shopMenuGO.GetComponent<ShopUI>();
        // ResetTrigger is passed in as a callback, so re-arming the trigger is left to the shop
        // UI.
        ui.Open(shopID, conversationID, ResetTrigger, -1);
    }

    protected override void SetInstructSpriteVisible(bool isVisible, int playerID = 0)
    {
        if (DialogController.S.IsConversationActive() || _currTutorialIdx > -1)
        {
            // tutorial items; prevent instruct sprite from being visible
            // so it doesn't overlap with the conversation
            return;
        }

        base.SetInstructSpriteVisible(isVisible, playerID);
    }
}
