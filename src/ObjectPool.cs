/*
 * Keeps inactive instances of one prefab for reuse. SetObjectPool must run first, because it sets
 * the prefab and creates the list. GetObject hands out a pooled or new instance, and PoolObject
 * deactivates returned ones and stores them.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Obsolete("Use PoolManager instead")]
public class ObjectPool : MonoBehaviour {

	public int defaultPoolSize = 3;


	private GameObject _prefab;
	private List<GameObject> _objects;





	public void SetObjectPool(GameObject objectPrefab, int initialPoolSize) {
		_prefab = objectPrefab;
		if (_objects == null) {
			_objects = new List<GameObject>();
		}

		// Instances take the prefab's name, without the "(Clone)" suffix that Instantiate adds.
		for (int i = 0; i < initialPoolSize; i++) {
			GameObject newObject = Instantiate(objectPrefab) as GameObject;
			newObject.name = objectPrefab.name;
			newObject.SetActive(false);
			
			_objects.Add(newObject);
		}
	}

	public GameObject GetObject(bool onlyPooled) {
		if (_objects.Count > 0) {
			GameObject gameObject = _objects[0];

			_objects.RemoveAt(0);
			// The instance is unparented before it is activated.
			gameObject.transform.parent = null;
			gameObject.SetActive(true);

			return gameObject;
		}
		else if (!onlyPooled) {
			// Reached when the pool is empty and onlyPooled is false. With onlyPooled true, null
			// is returned instead.
			GameObject gameObject = Instantiate(_prefab as GameObject) as GameObject;
			gameObject.name = _prefab.name;

			return gameObject;
		}
		return null;
	}

	public void PoolObject(GameObject obj) {
		obj.SetActive(false);
		_objects.Add(obj);
	}

	public void ClearPool() {
		for (int i = 0; i <_objects.Count; i++) {
			Destroy(_objects[i]);
		}
		// Destroy takes effect at the end of the frame, while clearing the list drops the
		// references right away.
		_objects.Clear();
	}
}
