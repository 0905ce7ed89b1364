/*
 * Obsolete Menu subclass with a static instance and a private player-count constant.
 */
using UnityEngine;

[System.Obsolete]
public class MenuLeadBoard : Menu {
	
	public static MenuLeadBoard S;
	private const int kPlayerCount = 5;

}
