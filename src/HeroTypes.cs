/// <summary>
/// The playable characters. Dialogue data names them by these member names and actor ids are
/// cast to it; NONE means no hero.
/// </summary>
public enum HeroTypes
{
    NONE,
    BART,
    CLU,
    KOBO,
    KAIIM,
    ZULA,
    Player,
    Player2
}
