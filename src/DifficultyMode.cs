/// <summary>
/// Game difficulty, ordered from easiest to hardest, so one less is the next easier mode.
/// Normal, Hard and Insane are the indexes of the difficulty popup buttons; Easy lies below
/// Normal and shares its value with None (-1), which the popup shows as nothing selected.
/// </summary>
public enum DifficultyMode
{
    None = -1,
    Easy = -1,
    Normal = 0,
    Hard = 1,
    Insane = 2
}
