using UnityEngine;

/// <summary>
/// A GameMessage from a player's input: the player id and, for INPUT_AXIS, the move axis.
/// </summary>
public class GameInputMessage : GameMessage
{
    public Vector2 analog;
    public int player_id;
}
