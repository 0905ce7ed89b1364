using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete]
public class MenuName : Menu
{
	/// <summary>
	/// Kept only so existing scenes referencing this component still load.
	/// </summary>
	public static MenuName S;		// Quick referenceable static instance of this class
}
