/// <summary>
/// A message handed to GameManager, a game state or a hero; mType says what it is.
/// </summary>
public class GameMessage
{
    public MessageTypes mType;
}
