/*
 * Start menu class holding only a static instance field S.
 */
using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete]
public class MenuStart : Menu {

	public static MenuStart S;
}
