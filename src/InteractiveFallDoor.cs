/*
 * Topples a door once the base interaction fires. A coroutine turns the parent transform one
 * degree per 0.01 s wait until it reaches 90 degrees, with a negative z angle for RIGHT and a
 * positive one for LEFT.
 */
using UnityEngine;

public class InteractiveFallDoor : Interactive
{
    public Directions doorDirection;

    private Transform doorAnchor;
    private float rotateAngle;
    private float rotateToward;

    void Start()
    {
        doorAnchor = transform.parent;
        if (doorDirection == Directions.RIGHT)
        {
            rotateToward = -1;
        }
        else if (doorDirection == Directions.LEFT)
        {
            rotateToward = 1;
        }
    }

    protected override void DoInteractive()
    {
        base.DoInteractive();
        FallDoor();
    }

    private void FallDoor()
    {
        StartCoroutine("DoorRotate");
    }

    private System.Collections.IEnumerator DoorRotate()
    {
        // rotateAngle is kept between calls, so once it reaches 90 a later run of the loop exits
        // at once.
        while (rotateAngle < 90)
        {
            rotateAngle += 1;
            doorAnchor.eulerAngles = new Vector3(0, 0, rotateToward * rotateAngle);
            yield return new WaitForSeconds(0.01f);
        }
    }
}
