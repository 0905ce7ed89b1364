/*
 * Builds the corner markers and a camera-bounds trigger from the background cube in Awake, links
 * child doors to this room in Start, and registers with RoomManager on enable, waiting for loading
 * to finish if a level is loading. The size and corner getters prefer the collider's bounds and
 * otherwise use the corner transforms or the cube's scale.
 */
using UnityEngine;

public class Room : MonoBehaviour
{   
	public Transform doorAnchor;
	[HideInInspector] public RoomDoor[] roomDoors;

	public Transform BGCube;
	public Transform leftBottom;
	public Transform rightTop;

	public BoxCollider2D cameraBounds = null;

	void Awake()
	{
		if(BGCube != null)
		{
			leftBottom.position = BGCube.position;
			// The cube's position is its bottom-left corner and its scale is its size, so position
			// (2,3) with scale (10,6) gives a top-right of (12,9).
			rightTop.position = new Vector2(BGCube.position.x + BGCube.localScale.x, BGCube.position.y + BGCube.localScale.y);

			if(BGCube.gameObject.layer != Layers.IgnoreRaycast)
			{
				Debug.LogWarning("BGCube is using layer " + LayerMask.LayerToName(BGCube.gameObject.layer) + ", changing to Ignore Raycast");
				BGCube.gameObject.layer = Layers.IgnoreRaycast;
			}
			BGCube.tag = "Untagged";

			if(cameraBounds == null)
			{
				// Add the bounds now so that we don't try to use it later
				cameraBounds = BGCube.gameObject.AddComponent<BoxCollider2D>();
				cameraBounds.isTrigger = true;
				cameraBounds.size = Vector2.one;
				// A unit box offset by half spans local (0,0) to (1,1), so the cube's scale
				// stretches it over the same rectangle as the corner markers.
				cameraBounds.offset = Vector2.one * 0.5f;
			}
		}
	}

	void Start()
	{
		if(doorAnchor != null)
		{		
			roomDoors = doorAnchor.GetComponentsInChildren<RoomDoor>();
			foreach(RoomDoor door in roomDoors)
			{
				door.belongedRoom = this;
			}
		}
	}

	void OnEnable()
	{
		if(GameManager.S.IsLoadingLevel())
			GameManager.S.LoadingCompleteEvent += Init;
		else
			Init();
	}

	void Init()
	{
		// Unsubscribing first stops a later loading event from entering the room a second time.
		GameManager.S.LoadingCompleteEvent -= Init;
		RoomManager.S.EnterRoom(this);
	}

	public Vector2 GetRoomSize()
	{
		if(cameraBounds != null)
		{
			return cameraBounds.bounds.size;
		}
		else
		{
			return new Vector2(BGCube.localScale.x, BGCube.localScale.y);
		}
	}

	public Vector2 GetLeftBottomPosition()
	{
		if(cameraBounds != null)
		{
			return cameraBounds.bounds.min;
		}
		else
		{
			return leftBottom.position;
		}
	}

	public Vector2 GetRightTopPosition()
	{
		if(cameraBounds != null)
		{
			return cameraBounds.bounds.max;
		}
		else
		{
			return rightTop.position;
		}	
	}

	public bool IsPointInBounds(Vector2 point)
	{
		if(cameraBounds != null)
		{
			return cameraBounds.OverlapPoint(point);
		}

		// With no bounds collider, no point counts as inside, unlike the size and corner getters,
		// which fall back to the transforms.
		return false;
	}
}
