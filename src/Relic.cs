/*
 * Serializable relic definition: a numeric id, localized name and description keys, an icon and an
 * AreaLevelID location.
 */
using UnityEngine;

[System.Serializable]
public class Relic
{
	public const short noID = 0;
	public short id;
	public string internalName;
	[LocalizedTextID]
	public string nameTextID;
	[LocalizedTextID]
	public string descriptionTextID;
	public Sprite icon;
    [AreaLevelIDAttribute]
    public AreaLevelID location;
}
