using UnityEngine;

/// <summary>
/// Setup a custom class to handle multiple sprite as child of root object for DestructibleEnemy
/// </summary>
public class DestructibleEnemyMultipleSprite : DestructibleEnemy
{
    public SpriteRenderer[] enemySprites;

    #region Unity WorkFlows
    /// <summary>
    /// Tints every listed renderer instead of only the single entity sprite; a null slot in
    /// enemySprites throws.
    /// </summary>
    public override void UpdateSpriteColor(Color color)
    {
        for (int i = 0; i < enemySprites.Length; i++)
        {
            enemySprites[i].color = color;
        }
    }

    /// <summary>
    /// Resets to white rather than a stored base colour, so any tint authored on these sprites is
    /// lost after a flash.
    /// </summary>
    protected override void ResetColor()
    {
        for (int i = 0; i < enemySprites.Length; i++)
        {
            enemySprites[i].color = Color.white;
        }
    }
    #endregion
}
