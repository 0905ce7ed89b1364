/// <summary>
/// The kinds of hero item that can be upgraded.
/// </summary>
public enum InventoryTypes
{
}
