/*
 * Holds a static instance slot and three map transforms.
 */
using UnityEngine;

[System.Obsolete("Use Room instead")]
public class MapAnchor : MonoBehaviour {

	public static MapAnchor S;
	public Transform 	BGCube;
	public Transform  	leftBottom;
	public Transform 	rightTop;

}
