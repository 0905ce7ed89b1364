/*
 * Map menu state kept as fields on a Menu subclass: hero types, hero icons, two corner anchors and
 * a background cube.
 */
using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete]
public class MenuMap : Menu
{
	public static MenuMap S;
	
	private HeroManager heroManager;
	
	public HeroTypes[] heros;		
	public GameObject[] heroIcon;
	
	public Transform anchorLB; // Left Bottom
	public Transform anchorRT; // Right Top
	
	private float mapLength;
	private float mapHeight;

	public Transform mapBGCube;
}
