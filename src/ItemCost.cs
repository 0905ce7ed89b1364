using System;

/// <summary>
/// An amount of one resource that something costs. A struct: lists of it hold copies.
/// </summary>
[Serializable]
public struct ItemCost
{
    public ResourceTypes itemCostType;
    public int itemCostAmount;
}
