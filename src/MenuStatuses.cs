/// <summary>
/// The state of a menu.
/// </summary>
public enum MenuStatuses
{
}
