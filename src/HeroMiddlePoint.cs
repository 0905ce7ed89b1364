using UnityEngine;

/// <summary>
/// A camera point of interest that stays halfway between two targets (the two heroes of a shared
/// screen) while the component is enabled.
/// </summary>
public class HeroMiddlePoint : MonoBehaviour {

	private Transform _point1;
	private Transform _point2;

	public void SetPoints(Transform point1, Transform point2) {
		_point1 = point1;
		_point2 = point2;
		UpdatePosition();
	}

	void LateUpdate() {
		UpdatePosition();
	}

	void UpdatePosition() {
		// A destroyed target leaves the point where it last was.
		if (_point1 == null || _point2 == null) {
			return;
		}
		Vector3 middle = (_point1.position + _point2.position) * 0.5f;
		// z stays as it is so the point keeps its depth.
		middle.z = transform.position.z;
		transform.position = middle;
	}
}
