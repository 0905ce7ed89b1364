using System;

/// <summary>
/// The settings of one difficulty, looked up by GameManager.GetDifficultySettings.
/// </summary>
[Serializable]
public class DifficultySettings
{
    public DifficultyMode difficulty;
}
