/*
 * Component that holds door links, a facing and a zoom position, with no behaviour of its own.
 */
using UnityEngine;

public class RoomDoorOld : MonoBehaviour 
{
	public Room					belongedRoom;
	public Room 				connectedRoom;	
	public Directions			doorFacing;	
	private Vector3				doorZoomPosition;
}
