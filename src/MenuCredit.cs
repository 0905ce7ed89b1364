/*
 * Obsolete Menu subclass holding only a static instance reference.
 */
using UnityEngine;

[System.Obsolete]
public class MenuCredit : Menu {
	public static MenuCredit S;
}
