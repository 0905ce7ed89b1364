/*
 * Watches collisions on the door and sorts objects that are heavy enough into an open-path list or
 * a close-path list, by which side of the door's center they touch, given moveDirection.
 * ActiveDoorControl sets doorStatus before it calls IsPathBlocked. A collision stops the door
 * through StopMoving when the object lands in the path the door is moving along, and always calls
 * DoorPathBlock. An exit calls DoorPathClear once either list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorCollideCheck : MonoBehaviour
{
	public ActiveDoorControl connectControl;
	public DoorSwitchDirections moveDirection;
	/// <summary>
	/// Only layers in this mask are tracked.
	/// </summary>
	public LayerMask checkLayer;
	public DoorState doorStatus;
	/// <summary>
	/// Rigidbodies lighter than this, and colliders without a rigidbody, are ignored; 0 counts
	/// every collider regardless of mass.
	/// </summary>
	public float minBlockMass = 100;
	private List<GameObject> openPathObstacle = new List<GameObject>();
	private List<GameObject> closePathObstacle = new List<GameObject>();
	
	/// <summary>
	/// Returns false when the list for the current direction is empty; otherwise it resets
	/// doorStatus to NotMoving and reports blocked. While NotMoving it always reports blocked.
	/// </summary>
	public bool IsPathBlocked()
	{
		if (doorStatus == DoorState.Opening && openPathObstacle.Count == 0 || doorStatus == DoorState.Closing && closePathObstacle.Count == 0)
			return false;
		
		doorStatus = DoorState.NotMoving;
        return true;
	}
	
	void OnCollisionEnter2D(Collision2D coll) 
	{
	    if (((1 << coll.gameObject.layer) & checkLayer) != 0)
		{
	        // Ignored while the door is at rest, for light bodies, and for objects already in the
	        // close list.
	        if (doorStatus == DoorState.NotMoving
				|| minBlockMass != 0 && (coll.rigidbody == null || coll.rigidbody.mass < minBlockMass)
                || closePathObstacle.Contains(coll.gameObject))
                return;
			switch (moveDirection)
			{
			// A DOWN door opens downward, so a contact above its center is in the closing path and
			// one below is in the opening path; a contact exactly level goes in neither list. The
			// other directions mirror this.
			case DoorSwitchDirections.DOWN:
				if (coll.contacts[0].point.y > transform.position.y)
				{
					closePathObstacle.Add(coll.gameObject);
				}
				else if (coll.contacts[0].point.y < transform.position.y)
				{
					openPathObstacle.Add(coll.gameObject);
				}
				break;
			case DoorSwitchDirections.UP:
				if (coll.contacts[0].point.y < transform.position.y)
				{
					closePathObstacle.Add(coll.gameObject);
				}
				else if (coll.contacts[0].point.y > transform.position.y)
				{
					openPathObstacle.Add(coll.gameObject);
				}
				break;
			case DoorSwitchDirections.LEFT:
				if (coll.contacts[0].point.x > transform.position.x)
				{
					closePathObstacle.Add(coll.gameObject);
				}
				else if (coll.contacts[0].point.x < transform.position.x)
				{
					openPathObstacle.Add(coll.gameObject);
				}
				break;
			case DoorSwitchDirections.RIGHT:
				if (coll.contacts[0].point.x < transform.position.x)
				{
					closePathObstacle.Add(coll.gameObject);
				}
				else if (coll.contacts[0].point.x > transform.position.x)
				{
					openPathObstacle.Add(coll.gameObject);
				}
				break;
			}
			// Stops the move only when an obstacle is listed on the side the door is moving
			// toward.
			if (doorStatus == DoorState.Opening && openPathObstacle.Count != 0)
			{
				doorStatus = DoorState.NotMoving;
				connectControl.StopMoving();
			}
			else if (doorStatus == DoorState.Closing && closePathObstacle.Count != 0)
			{
				doorStatus = DoorState.NotMoving;
				connectControl.StopMoving();
			}
        	
			// Reached by every tracked collision that passed the filters, even one sorted into the
			// other list.
			connectControl.DoorPathBlock();
		}
	}
	
	void OnCollisionExit2D(Collision2D coll) 
	{
	    if (((1 << coll.gameObject.layer) & checkLayer) != 0)
		{
	        // A listed obstacle is dropped on exit even while the door rests, so it does not stay listed
	        // after it leaves.
	        bool wasListed = closePathObstacle.Remove(coll.gameObject) | openPathObstacle.Remove(coll.gameObject);
	        // wasListed uses | instead of || so both Remove calls run; an unlisted object leaving
	        // a door at rest needs no more work.
	        if (doorStatus == DoorState.NotMoving && !wasListed)
                return;
			// An exit can arrive with no contacts, and then the side test is skipped.
			if (coll.contacts.Length > 0)
			switch (moveDirection)
			{
			case DoorSwitchDirections.DOWN:
				if (coll.contacts[0].point.y > transform.position.y)
				{
					closePathObstacle.Remove(coll.gameObject);
				}
				else if (coll.contacts[0].point.y < transform.position.y)
				{
					openPathObstacle.Remove(coll.gameObject);
				}
				break;
			case DoorSwitchDirections.UP:
				if (coll.contacts[0].point.y < transform.position.y)
				{
					closePathObstacle.Remove(coll.gameObject);
				}
				else if (coll.contacts[0].point.y > transform.position.y)
				{
					openPathObstacle.Remove(coll.gameObject);
				}				break;
			case DoorSwitchDirections.LEFT:
				if (coll.contacts[0].point.x > transform.position.x)
				{
					closePathObstacle.Remove(coll.gameObject);
				}
				else if (coll.contacts[0].point.x < transform.position.x)
				{
					openPathObstacle.Remove(coll.gameObject);
				}				break;
			case DoorSwitchDirections.RIGHT:
				if (coll.contacts[0].point.x < transform.position.x)
				{
					closePathObstacle.Remove(coll.gameObject);
				}
				else if (coll.contacts[0].point.x > transform.position.x)
				{
					openPathObstacle.Remove(coll.gameObject);
				}				break;
			}
			// Fires when either list is empty, so a door blocked on one side still hears when the
			// other side clears.
			if (openPathObstacle.Count == 0 || closePathObstacle.Count == 0)
			{
				connectControl.DoorPathClear();
			}
		}
	}
	
}
