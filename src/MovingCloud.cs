/*
 * Waypoint mover that follows just one axis of each waypoint, keeping the other coordinates at the
 * object's current position. It always wraps back to waypoint 0 rather than reversing.
 */
using UnityEngine;

public class MovingCloud : MovingObject {
	public bool isHorizontal = true;

	protected override void Start() {
		pointAmount = movingPoints.Length;
		moveStartPoint = transform.position;
		if (isHorizontal) {
			// The first leg starts from where the object stands and aims at the next waypoint's x,
			// or y when vertical.
			moveEndPoint = new Vector3 (movingPoints [currentPoint + 1].position.x, transform.position.y, transform.position.z);
		} else {
			moveEndPoint = new Vector3 (transform.position.x, movingPoints [currentPoint + 1].position.y, transform.position.z);
		}
		journeyLength = Vector3.Distance (moveStartPoint, moveEndPoint);
		startTime = Time.time;
		currentPoint ++;
		// If the object already sits on that coordinate, the leg has zero length and Update would
		// divide by it, so the next leg is set up at once.
		if (journeyLength == 0) {
			SetDirection ();
		}
	}

	protected override void SetDirection() {
		// At the last index the leg restarts from waypoint 0, so the object jumps to that
		// coordinate and moves toward waypoint 1.
		if (currentPoint + 1 == pointAmount) {
			currentPoint = 0;
		}
		if (isHorizontal) {
			moveStartPoint = new Vector3 (movingPoints [currentPoint].position.x, transform.position.y, transform.position.z);
			moveEndPoint = new Vector3 (movingPoints [currentPoint + 1].position.x, transform.position.y, transform.position.z);
		} else {
			moveStartPoint = new Vector3 (transform.position.x, movingPoints [currentPoint].position.y, transform.position.z);
			moveEndPoint = new Vector3 (transform.position.x, movingPoints [currentPoint + 1].position.y, transform.position.z);
		}
		journeyLength = Vector3.Distance (moveStartPoint, moveEndPoint);
		startTime = Time.time;
		currentPoint ++;
	}

}
