/// <summary>
/// How the current level ended; None while it is still being played.
/// </summary>
public enum EndGameType
{
    None,
    Win,
    Loss
}
