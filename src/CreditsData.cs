using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The backer tiers shown by the credits minigame, loaded from Resources.
/// </summary>
public class CreditsData : ScriptableObject
{
	public const string kDataPath = "CreditsData";

	[Serializable]
	public class BackerData
	{
		/// <summary>
		/// The tier's pledge, which is also the points a name of this tier is worth.
		/// </summary>
		public int amount;
		/// <summary>
		/// Sorted alphabetically.
		/// </summary>
		public List<string> backerNames = new List<string>();
	}

	public List<BackerData> backers = new List<BackerData>();

	private static CreditsData _creditsData;

	/// <summary>
	/// Loads once and caches.
	/// </summary>
	public static CreditsData GetReference()
	{
		if (_creditsData == null) {
			_creditsData = Resources.Load(kDataPath) as CreditsData;
		}
		return _creditsData;
	}
}
