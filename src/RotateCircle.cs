using UnityEngine;

/// <summary>
/// Spins its object around z at a steady speed while enabled (e.g. a boomerang in flight).
/// </summary>
public class RotateCircle : MonoBehaviour {
	[Tooltip("Degrees per second; negative spins clockwise")]
	public float rotateSpeed = 720f;

	void Update() {
		transform.Rotate(0f, 0f, rotateSpeed * Time.deltaTime);
	}
}
