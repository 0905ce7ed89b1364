/// <summary>
/// The resources the game counts: currencies, health and the tower-defence base, and the
/// scrap kinds.
/// </summary>
public enum ResourceTypes
{
    NONE,
    Chip,
    RP,
    Heart,
    Mana,
    Stamina,
    TowerHealth,
    RESOURCE_OFFENSE,
    RESOURCE_SCRAP1,
    RESOURCE_SCRAP2,
    RESOURCE_SCRAP3,
    RESOURCE_SCRAP4
}
