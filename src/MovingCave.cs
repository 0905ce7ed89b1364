/*
 * Moves an object along a single axis. Each segment keeps the current position on the other axes
 * and takes only x, or only y, from the target moving point. Start runs from the current position
 * to the next point. SetDirection then chains the following segments and wraps the index so travel
 * restarts from point 0.
 */
using UnityEngine;

public class MovingCave : MovingObject
{
    public bool isHorizontal = true;

    protected override void Start()
    {
        pointAmount = movingPoints.Length;
        moveStartPoint = transform.position;

        if (isHorizontal)
        {
            // Reads movingPoints[currentPoint + 1], so at least two moving points are needed.
            moveEndPoint = new Vector3(movingPoints[currentPoint + 1].position.x, transform.position.y, transform.position.z);
        }
        else
        {
            moveEndPoint = new Vector3(transform.position.x, movingPoints[currentPoint + 1].position.y, transform.position.z);
        }

        journeyLength = Vector3.Distance(moveStartPoint, moveEndPoint);
        startTime = Time.time;

        currentPoint++;

        // A zero-length first segment is skipped at once by choosing the next one.
        if (journeyLength == 0f)
        {
            SetDirection();
        }
    }

    protected override void SetDirection()
    {
        // Wraps before indexing; with 3 points, after segments 0→1 and 1→2 currentPoint is 2, and
        // 2 + 1 == 3 resets it so the next segment is 0→1.
        if (currentPoint + 1 == pointAmount)
            currentPoint = 0;
        if (isHorizontal)
        {
            moveStartPoint = new Vector3(movingPoints[currentPoint].position.x, transform.position.y, transform.position.z);
            moveEndPoint = new Vector3(movingPoints[currentPoint + 1].position.x, transform.position.y, transform.position.z);
        }
        else
        {
            moveStartPoint = new Vector3(transform.position.x, movingPoints[currentPoint].position.y, transform.position.z);
            moveEndPoint = new Vector3(transform.position.x, movingPoints[currentPoint + 1].position.y, transform.position.z);
        }

        journeyLength = Vector3.Distance(moveStartPoint, moveEndPoint);
        startTime = Time.time;
        currentPoint++;
    }
}
