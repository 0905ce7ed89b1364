using UnityEngine;

//========
// OBSOLETE
//========

/// <summary>
/// Start Menu Script (Obsolete)
/// </summary>
public class MenuStartOld : Menu
{
}
