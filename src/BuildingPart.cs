using UnityEngine;

/// <summary>
/// The damage stages of one building part, from destroyed (first) to intact (last); see
/// MultiSpritePartSet.InitFromBuildingParts.
/// </summary>
[System.Serializable]
public class BuildingPart
{
	public Sprite[] partSprite;
}
