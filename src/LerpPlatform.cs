/*
 * Moves the object between the first two entries of movingPoints on request. ActiveTrigger with 1
 * heads for point 1 and with -1 for point 0, and DeactiveTrigger stops the move where it is.
 * StartMoving interpolates from the start position by elapsed time times movingSpeed over the
 * journey length, and ReachTerminal snaps to the endpoint when the fraction reaches 1. Start
 * places the object at movingPoints[currentPoint]. The class is marked obsolete and points to
 * MovingPlatform.
 */
using System.Collections;
using UnityEngine;

[System.Obsolete("Use MovingPlatform instead", false)]
public class LerpPlatform : MonoBehaviour {

    public Transform[] movingPoints = new Transform[2];//platform transform point container
    public float movingSpeed = 1f;//platform's moving speed
    public int currentPoint = 0;
    protected int pointAmount;
    protected int moveDirection;

    protected Vector3 moveStartPoint = Vector3.zero;
    protected Vector3 moveEndPoint = Vector3.zero;

    protected float distCovered;
    protected float fracJourney;
    protected float journeyLength;
    protected float startTime;
	
    protected virtual void Start() {
        pointAmount = movingPoints.Length;
        transform.position = movingPoints[currentPoint].position;
        journeyLength = Vector3.Distance(moveStartPoint, moveEndPoint);
    }

    IEnumerator StartMoving() {
        while (fracJourney < 1) {
            // Translating by the difference puts the object on the interpolated point in world
            // space.
            transform.Translate(Vector3.Lerp(moveStartPoint, moveEndPoint, fracJourney) - transform.position, Space.World);
            distCovered = (Time.time - startTime) * movingSpeed;
            // With speed 1 and a length of 4, the fraction is 0.5 after 2 seconds.
            fracJourney = distCovered / journeyLength;
            if (fracJourney >= 1) {
                // Snaps to the endpoint, since the last interpolated step fell short of it.
                ReachTerminal();
            }
            yield return null;
        }
    }//移动协程

    public void ReachTerminal() {//到达方向终点时
        if (moveDirection == 1) {
            transform.position = movingPoints[1].position;
        }else if (moveDirection == -1) {
            transform.position = movingPoints[0].position;
        }
    }

    //主动触发
    public void ActiveTrigger(int direction) {
        moveDirection = direction;
        if (moveDirection == 1) {
            moveStartPoint = transform.position;
            moveEndPoint = movingPoints[1].position;
            // A zero length skips the move, which also avoids dividing by zero in StartMoving.
            journeyLength = Vector3.Distance(transform.position, moveEndPoint);
            startTime = Time.time;
            if (journeyLength != 0) {
                fracJourney = 0.0f;
                StartCoroutine("StartMoving");
            }
        }else if (moveDirection == -1) {
            moveStartPoint = transform.position;
            moveEndPoint = movingPoints[0].position;
            journeyLength = Vector3.Distance(transform.position, moveEndPoint);
            startTime = Time.time;
            if (journeyLength != 0) {
                fracJourney = 0.0f;
                StartCoroutine("StartMoving");
            }
        }
    }

    //方向相反的主动触发
    public void DeactiveTrigger(int direction) {
        // Stops any move in progress, whatever direction is passed.
        StopCoroutine("StartMoving");
    }
}
