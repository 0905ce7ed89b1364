/*
 * Runs one shop visit. Open loads the shop's items and stores the conversation, close callback and
 * optional tutorial item, then activates the object so OnEnable either starts the shop dialogue or
 * sets up the tutorial item. Close starts DoClose at most once at a time; DoClose says goodbye or
 * just waits, hides the bottom bar, fires the callback and deactivates the object. The tutorial
 * item ID, set by Open, decides both paths and which bottom-bar options UpdateBottomBar shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class ShopUI : MonoBehaviour
{
    public ShopItemMenu shopItemMenu;
    public DialogueDatabase dialogueDatabase;
    public Color textHighlightColor;
    
    public ItemCardParams itemCardParams;
    [ShopID]
    public short shopID;

    [LocalizedTextID]
    public string chipCostTextID;
    [LocalizedTextID]
    public string rpCostTextID;
    [LocalizedTextID]
    public string buyTextID;
    [LocalizedTextID]
    public string freeTextID;
    [LocalizedTextID]
    public string soldTextID;
    [LocalizedTextID]
    public string lockedTextID;

    public BottomBarDisplayOptions bottomBarOptions;

    Shop _currentShop;
    Coroutine _closeCoroutine;
    Action _closeCallback;
    ShopDialogueHelper _shopDialogueHelper;

    public float dialogueCloseDelay = 1f;

    int _conversationID;

    [NonSerialized]
    public List<BottomBarDisplayOption> leftAlignedOptions;
    List<BottomBarDisplayOption> _origRightAlignedOptions;
    List<BottomBarDisplayOption> _tutorialOptions;

    short _tutorialShopItemID = -1;

    public short tutorialShopItemID { get { return _tutorialShopItemID; } }

    public ShopDialogueHelper shopDialogueHelper
    {
        get
        {
            return _shopDialogueHelper;
        }
    }

    void Awake()
    {
        _shopDialogueHelper = new ShopDialogueHelper(this, textHighlightColor);
        shopItemMenu.SetShopUI(this);

        // Kept so UpdateBottomBar can switch back from the tutorial list, which replaces
        // rightAlignedOptions on the same component.
        _origRightAlignedOptions = bottomBarOptions.rightAlignedOptions;
        leftAlignedOptions = bottomBarOptions.leftAlignedOptions;
        bottomBarOptions.enabled = false;
    }
    
    /// <summary>
    /// A shopItemID of -1 (the default) means a normal visit; any value of 0 or more makes this a
    /// tutorial visit.
    /// </summary>
    public void Open(short shopID, int conversationID, Action closeCallback, short shopItemID = -1)
    {
        SetShopID(shopID);

        // These fields must be set before SetActive below, because activation runs OnEnable, which
        // reads them.
        _conversationID = conversationID;
        _closeCallback = closeCallback;
        _tutorialShopItemID = shopItemID;

        bottomBarOptions.enabled = false;
        UpdateBottomBar(false);
        gameObject.SetActive(true);
        MenuManager.S.UpdateCanvasOrder(gameObject);
    }

    void SetShopID(short shopID)
    {
        // Reopening the same shop keeps the loaded shop and its item list instead of looking it up
        // again.
        if (_currentShop != null && _currentShop.id == shopID) {
            return;
        }
        this.shopID = shopID;
        _currentShop = DataManager.Instance.shopData.shops.Find(s => s.id == shopID);
        shopItemMenu.SetShopItems(_currentShop.itemsForSale);
    }

    void OnEnable()
    {
        if (DataManager.Instance == null) {
            return;
        }

        if (MenuManager.isMenuTestMode) {
            SetShopID(shopID);
        }

        if (_currentShop == null) {
            return;
        }

        // Hacky way to have the player buy items during the introduction
        if (_tutorialShopItemID > -1)
        {
            // Tutorial path: the bottom bar is shown at once, without the cancel option, and no
            // conversation is started.
            shopItemMenu.SetTutorialItem(_tutorialShopItemID);
            UpdateBottomBar(false);
            bottomBarOptions.enabled = true;
        }
        else
        {
            StartCoroutine(_shopDialogueHelper.StartConversation(dialogueDatabase, _conversationID));
        }
    }

    public void Close()
    {
        // Repeated Close calls during the delay start no second DoClose.
        if (_closeCoroutine != null) {
            return;
        }
        _closeCoroutine = StartCoroutine(DoClose());
    }

    public bool IsClosing()
    {
        return _closeCoroutine != null;
    }

    public IEnumerator DoClose()
    {
        // A tutorial visit has no conversation to end; it only waits the delay before hiding the
        // bottom bar.
        if (_tutorialShopItemID > -1)
        {
            yield return new WaitForSeconds(dialogueCloseDelay);
            bottomBarOptions.enabled = false;
        }
        else
        {
            // The goodbye line is set and the input hints hidden first, so the line stays on
            // screen for dialogueCloseDelay seconds before the conversation ends.
            _shopDialogueHelper.SetDialogueEntryID(ShopDialogueEntryID.Goodbye);
            bottomBarOptions.enabled = false;

            yield return new WaitForSeconds(dialogueCloseDelay);
            
            _shopDialogueHelper.EndConversation();
        }

        // The callback is cleared after use, so a later close without a new Open does not call it
        // again.
        if (_closeCallback != null)
        {
            _closeCallback();
            _closeCallback = null;
        }
        gameObject.SetActive(false);

        // Cleared last, so IsClosing stays true for the whole delay.
        _closeCoroutine = null;
    }

    public void UpdateBottomBar(bool showToggle)
    {
        bool isTutorial = (_tutorialShopItemID > -1);
        // The tutorial list is built once from the options in place at that time, leaving out any
        // option bound to Cancel; Confirm, Cancel and Toggle options give Confirm and Toggle.
        if (isTutorial && _tutorialOptions == null) {
            _tutorialOptions = new List<BottomBarDisplayOption>();
            foreach (BottomBarDisplayOption displayOption in bottomBarOptions.rightAlignedOptions) {
                int cancelButtonIndex = Array.IndexOf(displayOption.inputActions, InputActionID.Cancel);
                if (cancelButtonIndex > -1) {
                    // We don't want the cancel/exit button
                    continue;
                }
                _tutorialOptions.Add(displayOption);
            }
        }
        bottomBarOptions.rightAlignedOptions = isTutorial ? _tutorialOptions : _origRightAlignedOptions;
        // Left options appear only when the toggle is asked for and this is not a tutorial visit;
        // otherwise null is stored.
        bottomBarOptions.leftAlignedOptions = showToggle && !isTutorial ? leftAlignedOptions : null;

        // While the component is disabled the lists are only stored on it and reach the
        // BottomBarUI later.
        if (bottomBarOptions.isActiveAndEnabled)
        {
            BottomBarUI bottomBarUI = MenuManager.S.GetBottomBarUI();
            bottomBarUI.SetDisplayOptions(bottomBarOptions.leftAlignedOptions, bottomBarOptions.rightAlignedOptions);
        }
    }
}
