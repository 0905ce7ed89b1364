using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registry of the placed items that heroes can recycle or fuse: items register while operable and
/// unregister when removed; clearing it destroys every registered item.
/// </summary>
public class DestructWaitingList : MonoBehaviour
{
	public static DestructWaitingList S;

	List<GameObject> _objects = new List<GameObject>();

	void Awake()
	{
		S = this;
	}

	/// <summary>
	/// Registering the same object twice keeps one entry.
	/// </summary>
	public void RegisterObject(GameObject go)
	{
		if (!_objects.Contains(go))
		{
			_objects.Add(go);
		}
	}

	public void UnRegisterObject(GameObject go)
	{
		_objects.Remove(go);
	}

	/// <summary>
	/// Registered objects within range of position in the 2D plane (z is ignored), in registration
	/// order.
	/// </summary>
	public List<GameObject> GetObjectsInRange(Vector3 position, float range)
	{
		List<GameObject> result = new List<GameObject>();
		float rangeSqr = range * range;
		for (int i = 0; i < _objects.Count; i++)
		{
			GameObject go = _objects[i];
			if (go != null && ((Vector2)(go.transform.position - position)).sqrMagnitude <= rangeSqr)
			{
				result.Add(go);
			}
		}
		return result;
	}

	/// <summary>
	/// Destroys every registered object and empties the list.
	/// </summary>
	public void ClearObject()
	{
		// Copied first because destroyed items unregister themselves.
		GameObject[] objects = _objects.ToArray();
		_objects.Clear();
		foreach (GameObject go in objects)
		{
			if (go != null)
			{
				Destroy(go);
			}
		}
	}
}
