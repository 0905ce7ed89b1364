/*
 * Obsolete Menu subclass that adds nothing to the inherited fields.
 */
using UnityEngine;

[System.Obsolete]
public class MenuDificultySelect : Menu 
{

}
