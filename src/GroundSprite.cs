/*
 * Spawns a ground top when play starts: a left corner prefab one y-scale above this object, a
 * right corner also shifted right by the x scale, and platform prefabs stepped one unit at a time
 * between them.
 */
using UnityEngine;

public class GroundSprite : MonoBehaviour {

    public GameObject s_cornerLeft;
    public GameObject s_cornerRight;
    public GameObject s_platform;

    void Start ()
    {
        //Top Left Corner
        Vector3 newPosition = transform.position;
        newPosition.y += transform.localScale.y;
        Instantiate(s_cornerLeft, newPosition, transform.rotation);

        //Top Right Corner
        Vector3 newPosition1 = transform.position;
        newPosition1.y += transform.localScale.y;
        newPosition1.x += transform.localScale.x;
        Instantiate(s_cornerRight, newPosition1, transform.rotation);

        Vector3 newPosition2 = transform.position;
        newPosition2.y += transform.localScale.y;
        // With an x scale of 5 this runs for i = 1 to 3, placing pieces at x+1, x+2 and x+3.
        for (int i = 1; i < transform.localScale.x -1; i++)
        {
            newPosition2.x ++;
            Instantiate(s_platform, newPosition2, transform.rotation);
        }
    }
}
