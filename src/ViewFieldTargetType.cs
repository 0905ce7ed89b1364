/// <summary>
/// The kind of a Targetable object; None means any.
/// </summary>
public enum ViewFieldTargetType
{
    None
}
