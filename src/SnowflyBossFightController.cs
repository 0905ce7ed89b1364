/*
 * Obsolete component that only holds a Transform reference to its anchors.
 */
using UnityEngine;

[System.Obsolete]
public class SnowflyBossFightController : MonoBehaviour 
{
	public Transform			DragonFlyAnchors = null;
}
