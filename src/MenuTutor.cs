/*
 * Tutorial menu fields: a static instance S and totalTutor, which defaults to 9.
 */
using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete]
public class MenuTutor : Menu
{
	public static MenuTutor S;


	public int totalTutor = 9;
}
