// IMPORTS =====================================================================
using UnityEngine;

//========
// OBSOLETE
//========

// CLASSES =====================================================================
[System.Obsolete]
public class MenuSkipCutscene : Menu
{
	// STATIC ====================================================================
	public static MenuSkipCutscene S;		// Quick referenceable static instance

	// MEMBERS =================================================================
	public bool isShowingSkip = false;
}
