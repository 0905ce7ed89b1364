/*
 * Holds the list of relics and looks them up by id for a display name or sprite, and can mark
 * every relic as collected in the current game data.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The data which stores relics across an entire game.
/// Assets/Resources/Data/RelicData
/// </summary>
public class RelicData : ScriptableObject
{

	#region Data

    public const string kDataPath = "Data/RelicData";

	private static RelicData _relicData = null; // A reference to the script object
	public static RelicData GetReference()
	{
		// While playing, the instance comes from DataManager rather than this cache; in the editor
		// it is loaded once from Resources at kDataPath.
		if (Application.isPlaying)
		{
			return DataManager.Instance.relicData;
		}
		else
		{
			if (_relicData == null)
			{
                _relicData = Resources.Load(kDataPath) as RelicData;
			}
			return _relicData as RelicData;
		}
	}

	public List<Relic> relics = new List<Relic>();
	#endregion

	#region Actions
	public string GetRelicDisplayName(short relicID)
	{
		// Returns the localized name of the first relic with this id, or the literal "Relic" when
		// none matches.
		Relic relic = relics.Find((Relic r) => (r.id == relicID));
		if (relic != null)
		{
			return DialogController.S.GetLocalizedText(relic.nameTextID);
		}

		return "Relic";

	}
	public Sprite GetRelicSprite(short relicID)
	{
		Relic relic = relics.Find((Relic r) => (r.id == relicID));
		if (relic != null)
		{
			return relic.icon;
		}

		return null;

	}
    #endregion

    public static void UnlockAllRelics()
    {
        DataManager dataManager = DataManager.Instance;
        List<short> collectedRelics = dataManager.currentGameData.collectedRelics;
        // Clears the list first, so it ends up holding exactly the relic ids, in data order.
        collectedRelics.Clear();
        foreach (Relic relic in dataManager.relicData.relics)
        {
            collectedRelics.Add(relic.id);
        }
    }

}
