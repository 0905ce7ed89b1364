/*
 * Drives a bargaining conversation for a single shop item. When enabled, it deactivates its
 * GameObject unless three things hold: the level lies in visibilityRanges, the player is not
 * controlling Bart, and some NickConversation's item in shop shopID is found, not owned and
 * unlocked. The first such entry becomes the offer. DoTrigger seeds Lua variables and starts the
 * conversation, OnResponseSelected records whether the player asked to bargain, and
 * OnConversationEnded reads bargainCost back to either buy the item or re-arm the trigger. Both
 * event handlers are subscribed in DoTrigger and removed in OnConversationEnded.
 */
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TriggeredShopNick : TriggeredObject
{
    [ShopID]
    public short shopID;

    [Serializable]
    public class NickConversation
    {
        public string bargainItem;

        [ShopItemID]
        public short itemID;

        /// <summary>
        /// Chip balance needed for bargainItem to be offered; for example, 850 Chip against the
        /// default 900 sets the Lua bargainItem to "none".
        /// </summary>
        public int requiredChip = 900;
    }

    [ConversationID]
    public short conversationID;
    public List<NickConversation> nickConversations;
    public List<VisibilityRange> visibilityRanges;

    private enum ConversationState
    {
        None,
        Start,
        Bargain,
        End
    }

    /// <summary>
    /// Read only in OnResponseSelected; once it leaves Start, later responses in the same
    /// conversation are ignored.
    /// </summary>
    private ConversationState _state = ConversationState.None;

    private NickConversation _availableConversation = null;
    private ShopItem _currShopItem;
    private bool _hasRequiredChip;

    private void OnEnable()
    {
        DataManager dataManager = DataManager.Instance;
        int numConversations = nickConversations.Count;

        // With no conversations or no game data the search is skipped, and the null check below
        // deactivates the object.
        if (numConversations > 0 && dataManager.currentGameData != null)
        {
            GameData gameData = dataManager.currentGameData;

            if (!CaravanObjectVisibility.IsInVisibilityRange(gameData, visibilityRanges))
            {
                gameObject.SetActive(false);
                Debug.LogWarning(name + ": disabled since current level is not in visibilityRanges");
                return;
            }

            CaravanLevel caravanLevel = LevelManager.S.level as CaravanLevel;
            if (caravanLevel != null)
            {
                bool isBartControllable = caravanLevel.bartControlRange.IsVisible(gameData);
                if (isBartControllable)
                {
                    gameObject.SetActive(false);
                    Debug.LogWarning(name + ": disabled since player is controlling Bart");
                    return;
                }
            }

            List<Shop> shops = dataManager.shopData.shops;
            ShopItem shopItem = null;

            // The shop is looked up by shopID, and each candidate item is searched for only in
            // that shop.
            Shop nickShop = shops.Find(s => s.id == shopID);

            for (int i = 0; i < numConversations; i++)
            {
                NickConversation nickConversation = nickConversations[i];
                shopItem = nickShop.itemsForSale.Find(item => item.id == nickConversation.itemID);
                if (shopItem == null)
                {
                    Debug.LogError(name + " shop itemID " + nickConversation.itemID + " not found");
                    continue;
                }

                if (gameData.IsShopItemAlreadyOwned(shopItem))
                {
                    Debug.Log(name + " ignore convo for " + shopItem.GetDisplayName() + " (player already has it)");
                    continue;
                }

                if (gameData.IsShopItemLocked(shopItem))
                {
                    Debug.Log(name + " ignore convo for " + shopItem.GetDisplayName() + " (not unlocked yet)");
                    continue;
                }

                // available new conversations
                _availableConversation = nickConversation;
                _currShopItem = shopItem;
                Debug.Log(name + " has convo for " + shopItem.GetDisplayName());
                break;
            }
        }

        // Reached on every path that found no offer, including an empty nickConversations list.
        if (_availableConversation == null)
        {
            gameObject.SetActive(false);
        }
    }

    public override void DoTrigger()
    {
        DialogController dialogController = DialogController.S;
        if (dialogController.IsConversationActive())
        {
            Debug.LogWarning(name + ": can't trigger while another conversation is active");
            return;
        }

        base.DoTrigger();

        _state = ConversationState.Start;
        dialogController.conversationEndedEvent += OnConversationEnded;
        dialogController.ResponseSelectedEvent += OnResponseSelected;

        int chipAmount = DataManager.Instance.GetResourceAmount(ResourceTypes.Chip);
        // Checked once per trigger, so both the bargain path and the Lua bargainItem use the
        // balance at the start of the conversation.
        _hasRequiredChip = chipAmount >= _availableConversation.requiredChip;

        DialogueLua.SetVariable("bargainItem", _hasRequiredChip ? _availableConversation.bargainItem : "none");
        // -1 means no deal; OnConversationEnded buys the item only if the conversation leaves a
        // value of 0 or more here.
        DialogueLua.SetVariable("bargainCost", -1);
        // Cleared before the conversation starts so that OnResponseSelected reads a value set
        // during it.
        DialogueLua.SetVariable("response", "none");
        dialogController.TryStartConversation(conversationID);
    }

    private void OnResponseSelected()
    {
        if (_state == ConversationState.Start)
        {
            // A true response moves to Bargain; any other response moves to End.
            if (DialogueLua.GetVariable("response").AsBool) // question choice
            {
                _state = ConversationState.Bargain;
                Debug.Log("Go to bargain conversation? " + _hasRequiredChip + " (required " + _availableConversation.requiredChip + " Chip)");
                if (!_hasRequiredChip)
                {
                    // while bargain convo is played, show "not enough chip" message
                    MenuManager.S.FadeInOutChipUI();
                }
            }
            else
            {
                _state = ConversationState.End;
            }
        }
    }

    private void OnConversationEnded()
    {
        DialogController dialogController = DialogController.S;
        // Unsubscribed first, so the handlers serve a single conversation for each trigger.
        dialogController.conversationEndedEvent -= OnConversationEnded;
        dialogController.ResponseSelectedEvent -= OnResponseSelected;

        Lua.Result result = DialogueLua.GetVariable("bargainCost");
        int newCost = result.AsInt;
        // Example: bargainCost 600 buys the item and removes 600 Chip, 0 buys it for free, and -1
        // re-arms the trigger.
        if (newCost > -1)
        {
            GameData gameData = DataManager.Instance.currentGameData;
            _currShopItem.Purchase(gameData);
            if (newCost > 0)
            {
                GameManager.S.AddResourceAmount(ResourceTypes.Chip, -newCost);
            }
            MusicManager musicManager = MusicManager.S;
            musicManager.PlayShot(musicManager.sfx_confirm);
            GUIDebugMenuManager.LogColor("green", "Bargained " + _currShopItem.GetDisplayName() + " for " + newCost + " Chip");

            // ResetTrigger is not called on this path, so the trigger stays in its triggered
            // state.
            enabled = false; // don't do anything after bargaining item
        }
        else
        {
            ResetTrigger();
        }
    }
}
