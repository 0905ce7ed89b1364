using System;
using UnityEngine;

//========
// OBSOLETE
//========

/// <summary>
/// Save Menu (Obsolete)
/// </summary>
public class MenuSaveOld : Menu
{
}
