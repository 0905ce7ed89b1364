/*
 * Door data holding a target room name and a facing; on its first Start it logs and deactivates
 * its own GameObject.
 */
using UnityEngine;

public class RoomDoor : MonoBehaviour 
{
	public string				connectedRoom;
	[HideInInspector]
	public Room					belongedRoom;
	public Directions			direction;	
	private Vector3				trnsferPoint;

	void Start()
	{
		Debug.Log("Disabled " + this);
		gameObject.SetActive(false);
	}
}
