/*
 * Identifies a level by an area index and a level index within that area, with value equality,
 * ordering and a readable label.
 */
using UnityEngine;

[System.Serializable]
public struct AreaLevelID
{	
	public int areaIndex;
	public int levelIndex;

	/// <summary>
	/// Sentinel (-1,-1) for no level; ToString prints it as "None".
	/// </summary>
	public static AreaLevelID None = new AreaLevelID(-1,-1);

	public AreaLevelID(int areaIndex, int levelIndex)
	{
		this.areaIndex = areaIndex;
		this.levelIndex = levelIndex;
	}

	public override bool Equals (object obj)
	{
		return obj is AreaLevelID && IsEqualTo((AreaLevelID)obj);
	}

	public bool IsEqualTo(AreaLevelID other)
	{
		return (areaIndex == other.areaIndex) && (levelIndex == other.levelIndex);
	}

	public static bool operator == (AreaLevelID a, AreaLevelID b)
	{
		return a.IsEqualTo(b);
	}

	public static bool operator != (AreaLevelID a, AreaLevelID b)
	{
		return !a.IsEqualTo(b);
	}

	/// <summary>
	/// Orders by area first, then by level within the same area, so (1,0) &gt; (0,5).
	/// </summary>
	public static bool operator > (AreaLevelID a, AreaLevelID b)
	{
		if (a.areaIndex > b.areaIndex)
		{
			return true;
		}
		else if(a.areaIndex == b.areaIndex && a.levelIndex > b.levelIndex)
		{
			return true;
		}
		
		return false;
	}

	public static bool operator < (AreaLevelID a, AreaLevelID b)
	{
		if(a.areaIndex < b.areaIndex)
		{
			return true;
		}
		else if(a.areaIndex == b.areaIndex && a.levelIndex < b.levelIndex)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Defined as not greater; this matches less-or-equal because any two IDs are either equal or
	/// one is strictly less.
	/// </summary>
	public static bool operator <= (AreaLevelID a, AreaLevelID b)
	{
		return ! (a>b);
	}

	public static bool operator >= (AreaLevelID a, AreaLevelID b)
	{
		return ! (a<b);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			// Equal IDs always give equal hashes, as Equals requires.
			return areaIndex ^ levelIndex;
		}
	}

	public override string ToString()
	{
		if(IsEqualTo(AreaLevelID.None))
		{
			return "None";
		}
		else
		{
			// Indices are zero-based but shown one-based: (0,2) prints "A1.3".
			return "A" + (areaIndex+1) + "." + (levelIndex+1);
		}
	}
}
