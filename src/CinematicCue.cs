/// <summary>
/// When a tower-defence cinematic plays.
/// </summary>
public enum CinematicCue
{
    EndOfWave
}
