/*
 * Moves the object through a list of waypoint transforms at a fixed speed, interpolating each leg
 * by elapsed time. SetDirection picks the next leg and resets the start, end, length and timing
 * fields that Update reads. With isRotate the path loops from the last point back to the first;
 * otherwise it runs back and forth, with isRevert tracking the backward pass.
 */
using UnityEngine;

public class MovingObject : MonoBehaviour {
	public Transform[]	movingPoints;
	public int 			currentPoint;
	
	public float movingSpeed = 1.0f;
	public bool isRotate = true;

	protected bool isRevert = false;
	protected int pointAmount;

	protected float distCovered;
	protected float fracJourney;
	protected float journeyLength;
	protected float startTime;

	protected Vector3 moveDirection = Vector3.zero;
	protected Vector3 moveStartPoint = Vector3.zero;
	protected Vector3 moveEndPoint = Vector3.zero;

	/// <summary>
	/// A null waypoint disables the component, so Start and Update do not run to dereference it.
	/// </summary>
	void Awake () {
		foreach (Transform point in movingPoints) {
			if (point == null) {
				enabled = false;
				Debug.LogError(this + " contains null values in movingPoints array; disabling component");
				break;
			}
		}
	}

	// Use this for initialization
	protected virtual void Start () {
		pointAmount = movingPoints.Length;
		SetDirection ();
	}

	protected virtual void Update () {
		
		// Progress is distance travelled over leg length. With speed 2, a 4-unit leg and 1 second
		// elapsed, fracJourney is 0.5 and the object sits halfway.
		distCovered = (Time.time - startTime) * movingSpeed;
		fracJourney = distCovered / journeyLength;

		// Translating by the gap between the interpolated point and the current position puts the
		// object exactly on the path each frame.
		transform.Translate(Vector3.Lerp(moveStartPoint, moveEndPoint, fracJourney) - transform.position, Space.World);
	
		// Lerp clamps past 1, so the object ends on the waypoint. Any overshoot time is dropped
		// when startTime restarts.
		if (fracJourney >= 1.0f) {
			SetDirection ();
		}
	}

	protected virtual void SetDirection() {
		if (!isRevert) {
			// Example with three points and isRotate off: legs run 0→1, then 1→2, then 2→1 and 1→0
			// with isRevert set, then 0→1 again.
			if (currentPoint + 1 != pointAmount) {
				moveStartPoint = movingPoints [currentPoint].position;
				moveEndPoint = movingPoints [currentPoint + 1].position;
				journeyLength = Vector3.Distance (moveStartPoint, moveEndPoint);
				startTime = Time.time;
				currentPoint ++;
			} else if (isRotate) {
				moveStartPoint = movingPoints [currentPoint].position;
				moveEndPoint = movingPoints [0].position;
				journeyLength = Vector3.Distance (moveStartPoint, moveEndPoint);
				startTime = Time.time;
				currentPoint = 0;
			} else {
				moveStartPoint = movingPoints [currentPoint].position;
				moveEndPoint = movingPoints [currentPoint-1].position;
				journeyLength = Vector3.Distance (moveStartPoint, moveEndPoint);
				startTime = Time.time;
				isRevert = true;
				currentPoint --;
			}
		} else {
			if (currentPoint != 0) {
				moveStartPoint = movingPoints [currentPoint].position;
				moveEndPoint = movingPoints [currentPoint-1].position;
				journeyLength = Vector3.Distance (moveStartPoint, moveEndPoint);
				startTime = Time.time;
				currentPoint --;
			} else {
				moveStartPoint = movingPoints [currentPoint].position;
				moveEndPoint = movingPoints [currentPoint + 1].position;
				journeyLength = Vector3.Distance (moveStartPoint, moveEndPoint);
				startTime = Time.time;
				isRevert = false;
				currentPoint ++;
			}
		}
	}
}
