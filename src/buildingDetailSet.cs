/// <summary>
/// Building data held by the obsolete BuildingTrigger; nothing reads it.
/// </summary>
[System.Serializable]
public class buildingDetailSet
{
}
