/// <summary>
/// The event numbers a spider nest takes: 1 and 2 send a spider to the caught object (an enemy
/// or a hero) with that action number, 3 restores a burned web.
/// </summary>
public static class SpiderMiniBoss_EventType
{
    public const int SPIDER = 1;
    public const int HERO = 2;
    public const int BURNED_WEB = 3;
}
