/*
 * Runs the shop's item grid. Init clones itemCard0 onto each placeholder child of cardAnchor, and
 * SetShopItems maps an item list onto those cards, with startColOffset as the horizontal scroll.
 * Each frame Update reads input for every player. Confirm works in steps: a press after a
 * greeting, thanks, owned or short-of-funds line shows the description, the next press arms a
 * purchase with a confirmation line, and the one after that buys. Toggle flips the description
 * panel, cancel backs out of an armed purchase or closes the shop, and axis input moves the
 * highlight, scrolling one column at the edges. Showing a description hides the speech bubble, and
 * hiding it shows the bubble again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//Manages the ShopItemCards, and data to assign to each
public class ShopItemMenu : MonoBehaviour
{
    public Image leftArrow;
    public Image rightArrow;
    public Transform cardAnchor;
    /// <summary>
    /// itemCard0 is itself one child of cardAnchor and serves as the template for the other
    /// children.
    /// </summary>
    public ShopItemCard itemCard0; //this gameObject is basically a prefab, will duplicate at runtime
    public ItemDescriptionPanel descriptionPanel;
    public const InputActionID toggleActionID = InputActionID.UIToggle;

    public int numRows = 2;

    private List<ShopItemCard> _cards;
    private int numCols;

    /// <summary>
    /// Counts the columns scrolled past; the first visible item index is startColOffset * numRows.
    /// </summary>
    private int startColOffset = 0; //assigned shop items start at this row
    private int numRequiredCols; //Number of cols to show all shop items

    private Vector2 highlightPos;
    private ShopItemCard _selectedCard;

    private List<ShopItem> _shopItems;

    private ShopUI _shopUI;
    /// <summary>
    /// Set by a confirm press or by SetTutorialItem, so that the next confirm buys the item;
    /// cleared by moving, buying or cancelling.
    /// </summary>
    private bool _isReadyToPurchase = false;


    void Start()
    {
        // Init may already have run through AssignShopItemsToCards if SetShopItems was called
        // first.
        if (_cards == null)
        {
            Init();
        }
    }

    public void SetShopUI(ShopUI shopUI)
    {
        _shopUI = shopUI;
    }

    private void Init()
    {
        int numCards = cardAnchor.childCount;
        _cards = new List<ShopItemCard>(numCards);
        
        // Integer division, e.g. 8 children with 2 rows gives 4 columns.
        numCols = numCards / numRows; //determines how many item cards to scroll through

        //Init cards
        for (int i = 0; i < numCards; i++)
        {
            Transform goT = cardAnchor.GetChild(i);
            ShopItemCard card;

            // The template card stays where it is; every other placeholder is replaced by a clone
            // at the same local position and then hidden.
            if (goT == this.itemCard0.transform)
            {
                card = itemCard0;
                _selectedCard = card; //first card created gets highlight initially
            }
            else
            {
                GameObject cardGo = Instantiate(itemCard0.gameObject);
                cardGo.name = itemCard0.name + i;
                cardGo.transform.SetParent(cardAnchor, false);
                cardGo.transform.localPosition = goT.localPosition;

                goT.gameObject.SetActive(false);

                card = cardGo.GetComponent<ShopItemCard>();
            }

            _cards.Add(card);
        }

        HideItemDescription();
    }

    //Makes ItemMenu gameObject visible and assigns ShopItem values
    public void SetShopItems(List<ShopItem> shopItems)
    {
        _shopItems = shopItems;

        // For example, 9 items in 2 rows need ceil(4.5) = 5 columns.
        numRequiredCols = Mathf.CeilToInt((float)_shopItems.Count / numRows);

        _isReadyToPurchase = false;
        startColOffset = 0;

        AssignShopItemsToCards();

        //Don't necessarily need the UI feature, but art hasn't been made to feature this element just yet.
        descriptionPanel.SetMode(ItemDescriptionPanel.Mode.Description);

        // isFirstTime suppresses the description, so the greeting stays up and the highlight
        // starts top-left.
        SelectCard(Vector2.zero, true);
    }

    public void SetTutorialItem(short itemID)
    {
        int shopItemIndex = _shopItems.FindIndex((ShopItem si) => { return si.id == itemID; });

        if (shopItemIndex < 0)
        {
            Debug.LogError("ShopItem not found, id " + itemID);
            return;
        }

        // Item index maps to the column as index / numRows and the row as index % numRows, e.g.
        // index 5 with 2 rows is (2, 1). The grid scrolls so that this column is visible.
        int itemCol = shopItemIndex / numRows;
        if (itemCol < startColOffset || itemCol >= startColOffset + numCols)
        {
            // For example, with 4 visible columns and the item in column 6, the offset becomes
            // max(0, 6 - 4 + 1) = 3, showing columns 3 to 6 with the item at local x 3.
            startColOffset = Mathf.Max(0, itemCol - numCols + 1);
            AssignShopItemsToCards();
        }
        Vector2 tutorialItemPos = new Vector2(itemCol - startColOffset, shopItemIndex % numRows);

        ShopItem shopItem = _shopItems[shopItemIndex];

        SelectCard(tutorialItemPos, false);

        HideItemDescription();
        // Armed so that the tutorial's next confirm buys immediately.
        _isReadyToPurchase = true;

        //Set player with insufficient resources the neccessary amount
        List<ItemCost> tutorialItemCost = shopItem.requiredItems;

        DataManager data = DataManager.Instance;

        foreach (ItemCost cost in tutorialItemCost)
        {
            int amount = data.GetResourceAmount(cost.itemCostType);

            // Tops the resource up to exactly the cost rather than adding the full cost.
            if (amount < cost.itemCostAmount)
            {
                Debug.Log("Adding " + (cost.itemCostAmount - amount) + " " + cost.itemCostType + " (current " + amount + ") so player can purchase " + shopItem.GetDisplayName());
                data.SetResourceAmount(cost.itemCostType, cost.itemCostAmount);
            }
        }
    }

    private void Cancel()
    {
        MusicManager mm = MusicManager.S;
        mm.PlayShot(mm.sfx_back);

        // The first cancel disarms a pending purchase and shows the description again; a cancel
        // with nothing armed closes the shop.
        if (_isReadyToPurchase)
        {
            _isReadyToPurchase = false;
            _selectedCard.ShowDescription(this);
        }
        else
        {
            descriptionPanel.Clear();
            _shopUI.Close();
        }
    }

    //Leaves out offset calc
    private ShopItemCard GetCardAt(Vector2 newPos)
    {
        // Cards are row-major, e.g. with 4 columns, x 1 and y 1 give index 1 * 4 + 1 = 5.
        int index = (int)newPos.y * numCols + (int)newPos.x;
        return _cards[index];
    }

    private void SelectCard(Vector2 newPos, bool isFirstTime = false)
    {
        if (_selectedCard != null)
        {
            _selectedCard.SetSelected(false);
        }

        // Any selection change disarms a pending purchase.
        _isReadyToPurchase = false;

        highlightPos = newPos;
        
        int index = (int)highlightPos.y * numCols + (int)highlightPos.x;
        _selectedCard = _cards[index];
        _selectedCard.SetSelected(true);

        // No description on the initial selection or for an empty card.
        if (!isFirstTime && !_selectedCard.IsEmpty())
        {
            _selectedCard.ShowDescription(this);
        }
    }

    void Update()
    {
        if (_shopUI.IsClosing())
        {
            return;
        }

        InputManager input = InputManager.S;
        int numPlayers = input.playerCount;

        // For each player, only the first matching action in this chain is handled per frame.
        for (int i = 0; i < numPlayers; i++)
        {
            if (input.GetButtonDown(input.confirmActionID, i))
            {
                ConfirmChoice();
            }
            else if (input.GetButtonDown(toggleActionID, i))
            {
                descriptionPanel.ToggleMode();
                UpdateBottomBarUI();
            }
            else if (_shopUI.tutorialShopItemID > -1)
            {
                //Tutorial ignores RP, weapon locks, etc. logic
                if (input.GetAnyButtonDown(i))
                {
                    MusicManager mm = MusicManager.S;
                    mm.PlayShot(mm.sfx_invalid);
                }
                // Returns from Update entirely, so later players are not read this frame; only
                // confirm and toggle work during the tutorial.
                return;
            }
            else if (input.GetButtonDown(input.cancelActionID, i))
            {
                Cancel();
            }
            else
            {
                Vector2 moveOffset = input.GetPlayerAxisOffset(i);
                MoveCursor(moveOffset);
            }
        }
    }

    private void ConfirmChoice()
    {
        if (_selectedCard.IsEmpty())
        {
            return;
        }

        ShopDialogueEntryID entryID = _shopUI.shopDialogueHelper.entryID;

        //First time is just checking the item description first. Don't want to blow the player's wallet for not knowing.
        if (entryID == ShopDialogueEntryID.Greeting || entryID == ShopDialogueEntryID.AlreadyOwned || entryID == ShopDialogueEntryID.NotEnoughChip || entryID == ShopDialogueEntryID.Thanks)
        {
            _selectedCard.ShowDescription(this);
            return;
        }

        HideItemDescription();

        if (_selectedCard.isAlreadyOwned)
        {
            _shopUI.shopDialogueHelper.SetDialogueEntryID(ShopDialogueEntryID.AlreadyOwned);
            return;
        }
        else if (entryID == ShopDialogueEntryID.Locked)
        {
            return;
        }

        MusicManager mm = MusicManager.S;

        if (!_isReadyToPurchase)
        {
            // An unavailable card still arms the purchase, and the next confirm then fails in
            // TryPurchaseItem and plays the NotEnoughChip line.
            if (_selectedCard.IsAvailable())
            {
                _shopUI.shopDialogueHelper.SetDialogueEntryID(ShopDialogueEntryID.PurchaseConfirm,
                    _selectedCard.GetDialogueVariables());
            }

            mm.PlayShot(mm.sfx_confirm);
            _isReadyToPurchase = true;
        }
        else
        {
            if (_selectedCard.TryPurchaseItem())
            {
                _shopUI.shopDialogueHelper.SetDialogueEntryID(ShopDialogueEntryID.Thanks);

                mm.PlayShot(mm.sfx_confirm);
                RefreshCards();
            }
            else
            {
                _shopUI.shopDialogueHelper.SetDialogueEntryID(ShopDialogueEntryID.NotEnoughChip);

                mm.PlayShot(mm.sfx_invalid);
            }

            _isReadyToPurchase = false;

            // In the tutorial, _isReadyToPurchase was just cleared, so Cancel closes the shop
            // after the one attempt.
            if (_shopUI.tutorialShopItemID > -1)
            {
                Cancel();
            }
        }
    }

    private void MoveCursor(Vector2 offset)
    {
        if (offset == Vector2.zero)
        {
            return;
        }

        offset.y *= -1; //shopItemGrid is flipped vertically for some reason

        Vector2 newPos = highlightPos + offset;

        // Scrolling pulls x back by one so the highlight stays on the edge column, e.g. x -1 at
        // offset 2 becomes offset 1, x 0. At offset 0, x stays -1 and the bounds check rejects the
        // move.
        if (newPos.x < 0 && startColOffset > 0)
        {
            //Shift grid left
            startColOffset--;
            newPos.x += 1;

            AssignShopItemsToCards();
        }
        else if (newPos.x >= numCols && (startColOffset + numCols) < numRequiredCols)
        {
            //Shift grid right (make sure there are enough cols to scroll right)
            startColOffset++;
            newPos.x -= 1;

            AssignShopItemsToCards();
        }

        bool isWithinBounds = true;

        // A rejected move keeps the highlight and plays the invalid sound.
        if (newPos.x < 0 || newPos.x >= numCols || newPos.y < 0 || newPos.y >= numRows)
        {
            isWithinBounds = false;
        }

        MusicManager mm = MusicManager.S;
        string soundEffect = mm.sfx_invalid;

        if (isWithinBounds)
        {
            SelectCard(newPos);

            // Left or up (after the flip, y > 0) plays one cursor sound; right or down plays the
            // other.
            if (offset.x < 0 || offset.y > 0)
            {
                soundEffect = mm.sfx_cursorUpLeft;
            }
            else
            {
                soundEffect = mm.sfx_cursorDownRight;
            }
        }

        mm.PlayShot(soundEffect);
    }

    //Assumes startColOffset has been set
    private void AssignShopItemsToCards()
    {
        if (_cards == null)
        {
            Init();
        }

        int numShopItems = _shopItems.Count;
        // The arrows only appear when there are more items than cards.
        bool requireColumn = numShopItems > _cards.Count;

        leftArrow.enabled = requireColumn && startColOffset > 0;
        // For example, with 5 required columns and 4 visible, the right arrow shows at offset 0 (5
        // > 4) but not at offset 1.
        rightArrow.enabled = requireColumn && (numRequiredCols - startColOffset) > numCols;

        int numCards = _cards.Count;
        int first = startColOffset * numRows;

        for (int i = 0; i < numCards; i++)
        {
            ShopItemCard itemCard = _cards[i];

            int col = i / numCols;
            int row = i % numCols;

            // Cards are row-major while items fill each column top to bottom. With 4 columns and 2
            // rows, card 5 (x 1, y 1) gets item first + 5/4 + (5%4)*2 = first + 3, matching column
            // 1, row 1.
            int shopItemIndex = first + col + row * numRows;

            if (shopItemIndex < numShopItems)
            {
                itemCard.SetShopItem(_shopUI, _shopItems[shopItemIndex], _shopUI.itemCardParams);
            }
            else
            {
                // Slots past the end of the list become empty cards.
                itemCard.SetShopItem(_shopUI, null, _shopUI.itemCardParams);
            }


            // All cards are deselected here; callers reselect through SelectCard.
            itemCard.SetSelected(false);
        }        
    }

    private void RefreshCards()
    {
        int numCards = _cards.Count;

        for (int i = 0; i < numCards; i++)
        {
            // Re-reads the game data so owned labels, levels and costs reflect the purchase.
            _cards[i].Refresh();
        }
    }

    public void ShowItemDescription(ShopItem item, List<ItemCost> costs)
    {
        descriptionPanel.SetShopItem(item, costs);
        descriptionPanel.gameObject.SetActive(true);

        // The description panel and the speech bubble are shown alternately, never together.
        _shopUI.shopDialogueHelper.SetDialogueVisible(false);
        UpdateBottomBarUI();
    }

    public void HideItemDescription()
    {
        descriptionPanel.gameObject.SetActive(false);
        _shopUI.shopDialogueHelper.SetDialogueVisible(true);
        UpdateBottomBarUI();
    }

    private void UpdateBottomBarUI()
    {
        bool panelHasStats = descriptionPanel.HasStatsToToggle();

        if (panelHasStats)
        {
            List<BottomBarDisplayOption> leftAlignedOptions = _shopUI.leftAlignedOptions;

            // The list is shared on ShopUI; the toggle option is added once, and only its text ID
            // changes afterwards.
            if (leftAlignedOptions.Count == 0)
            {
                BottomBarDisplayOption displayOption
                    = new BottomBarDisplayOption(string.Empty, new InputActionID[1] { toggleActionID });
                leftAlignedOptions.Add(displayOption);
            }

            DialogController dc = DialogController.S;
            BottomBarDisplayOption statsOption = leftAlignedOptions[0];
            // The label names the mode the toggle switches to.
            statsOption.textID = (descriptionPanel.currMode == ItemDescriptionPanel.Mode.Description)
                ? dc.statsTextID
                : dc.descriptionTextID;
        }

        _shopUI.UpdateBottomBar(panelHasStats);
    }
}
