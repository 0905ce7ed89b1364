/// <summary>
/// Something a SnowflyBubble can trap.
/// </summary>
public interface IBubbleEffect
{
    void EnterBubble(SnowflyBubble targetBubble);
    void ExitBubble();
}
