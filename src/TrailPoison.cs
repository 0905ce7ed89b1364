/*
 * Leaves MistPoison behind: one at Start, then another after each one-unit move from the anchor or
 * checkSpawnTime seconds without one; each mist lasts trailExistTime.
 */
using UnityEngine;

public class TrailPoison : MonoBehaviour {

    public GameObject mistPoison;

    public float checkSpawnTime = 3f;
    public float trailExistTime = 3f;

    protected MistPoison createPoison;

    protected Vector3 anchorPosition;
    protected float anchorTime;

    // Use this for initialization
    void Start () {
        //first poison
        anchorPosition = transform.position;
        anchorTime = Time.time;
        GenerateMist();
    }
	
	// Update is called once per frame
	void Update () {
        if (Vector3.Distance(transform.position, anchorPosition) >= 1f) {
            GenerateMist();
            anchorPosition = transform.position;
            anchorTime = Time.time;
        } else if ((Time.time - anchorTime) >= checkSpawnTime) {
            GenerateMist();
            // Only the time anchor resets here, so distance is still measured from the last
            // move-triggered spawn point.
            anchorTime = Time.time;
        }
    }

    void GenerateMist() {
        GameObject poison = Instantiate(mistPoison, transform.position, Quaternion.identity) as GameObject;
        createPoison = poison.GetComponent<MistPoison>();
        createPoison.destroyTime = trailExistTime ;
    }
}
