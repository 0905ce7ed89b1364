/*
 * Stores a target object, a start delay, a start flag and two queues of recorded Vector3 positions
 * and rotations.
 */
using System.Collections.Generic;
using UnityEngine;

public class CentiPedeFollow : MonoBehaviour
{
	public GameObject followPos;

	public float startFollowTime;

	protected bool isStartFollow;

	protected Queue<Vector3> positionQueqe = new Queue<Vector3>();

	protected Queue<Vector3> rotationQueqe = new Queue<Vector3>();
}
