/// <summary>
/// The shop conversation entries; each value is the id of the entry in the shop conversation.
/// </summary>
public enum ShopDialogueEntryID
{
    None = 0,
    Greeting = 1,
    PurchaseConfirm = 2,
    Thanks = 3,
    Goodbye = 4,
    NotEnoughChip = 5,
    Locked = 6,
    AlreadyOwned = 7
}
