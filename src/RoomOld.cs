/*
 * Obsolete room component whose serialized data is a nested set of camera min/max limits plus a
 * count and an array of connected room objects; it declares no methods.
 */
using UnityEngine;

[System.Obsolete]
public class RoomOld : MonoBehaviour
{
	[System.Serializable]
	public class CameraLimitSet
	{
		public float maxX = 0f;
		public float minX = 0f;
		public float maxY = 0f;
		public float minY = 0f;
	}

	public CameraLimitSet 			cameraLimit;
	public int 						connectedRoomNum; // num of connected rooms
	public GameObject[] 			connectedRoom;

	private Transform				spawnAnchor;	
	private SpawnPoint[]			spawnList;
	private Transform[] 			destructList;
	private Transform				room_Barrier;
}
