using System;

/// <summary>
/// The amount of one resource in a save; isDisplayable turns on once the player has had some.
/// </summary>
[Serializable]
public class ResourceSaveData
{
	public ResourceTypes resourceType;
	public int amount;
	public bool isDisplayable;

	public ResourceSaveData()
	{
	}

	public ResourceSaveData(ResourceSaveData source)
	{
		resourceType = source.resourceType;
		amount = source.amount;
		isDisplayable = source.isDisplayable;
	}
}
