using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of reusable objects, keyed by the prefab they were made from. Pooled objects are kept
/// inactive under this manager and handed out again instead of instantiating new copies. The first
/// manager is kept; a later copy (the title scene loaded again) removes itself. Also pools the
/// render textures used by offscreen indicators and portals, keyed by their pixel size.
/// </summary>
public class PoolManager : MonoBehaviour
{
	public static PoolManager S;

	[Header("Shared effects")]
	public GameObject fxBlood;
	public GameObject fxCrit;
	public GameObject fxShield;
	public GameObject fxStun;
	public GameObject fxResourcePickup;

	[Header("Shared prefabs")]
	public GameObject battleTextPrefab;
	public GameObject inputHintPrefab;
	public GameObject enemyArrowIndicator;
	public GameObject skipPlayerPhaseTrigger;

	[Header("Render textures")]
	public float renderTexturePixelsPerUnit = 100f;

	const int kRenderTextureDepth = 16;

	// prefab instance id -> inactive instances ready to be handed out
	Dictionary<int, List<GameObject>> _pools = new Dictionary<int, List<GameObject>>();
	// instance id -> how many times the instance was handed out, so a delayed return is dropped
	// once the instance has been returned and handed out again in the meantime
	Dictionary<int, int> _handOutCounts = new Dictionary<int, int>();
	// texture size -> unused textures of that size
	Dictionary<int, List<RenderTexture>> _renderTexturePools = new Dictionary<int, List<RenderTexture>>();

	void Awake()
	{
		if (S != null)
		{
			Destroy(this);
			return;
		}
		S = this;
	}

	void OnDestroy()
	{
		if (S == this)
		{
			S = null;
		}
	}

	List<GameObject> GetPool(GameObject prefab)
	{
		int key = prefab.GetInstanceID();
		List<GameObject> pool;
		if (!_pools.TryGetValue(key, out pool))
		{
			pool = new List<GameObject>();
			_pools.Add(key, pool);
		}
		return pool;
	}

	/// <summary>
	/// Hands out an active instance of prefab at position, unparented. The most recently returned
	/// instance is reused; a new one is instantiated only when the pool is empty.
	/// </summary>
	public GameObject GetObject(GameObject prefab, Vector3 position)
	{
		List<GameObject> pool = GetPool(prefab);
		GameObject go = null;
		// Instances destroyed while pooled (e.g. by their old parent) are skipped.
		while (go == null && pool.Count > 0)
		{
			go = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
		}

		if (go == null)
		{
			go = Instantiate(prefab, position, Quaternion.identity);
			go.name = prefab.name;
		}
		else
		{
			Transform t = go.transform;
			t.SetParent(null, false);
			t.position = position;
			t.rotation = Quaternion.identity;
			t.localScale = prefab.transform.localScale;
		}

		int id = go.GetInstanceID();
		int count;
		_handOutCounts.TryGetValue(id, out count);
		_handOutCounts[id] = count + 1;

		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Deactivates go and keeps it for the next GetObject of the same prefab. Returning an object
	/// that is already pooled does nothing, so it is never handed out twice.
	/// </summary>
	public void PutObject(GameObject prefab, GameObject go)
	{
		if (go == null)
		{
			return;
		}

		List<GameObject> pool = GetPool(prefab);
		if (pool.Contains(go))
		{
			return;
		}

		go.SetActive(false);
		go.transform.SetParent(transform, false);
		pool.Add(go);
	}

	/// <summary>
	/// Returns go after delay seconds, unless by then it was returned and handed out to someone
	/// else.
	/// </summary>
	public void ReturnToPoolAfterDelay(GameObject prefab, GameObject go, float delay)
	{
		int count;
		_handOutCounts.TryGetValue(go.GetInstanceID(), out count);
		StartCoroutine(DoReturnToPoolAfterDelay(prefab, go, delay, count));
	}

	IEnumerator DoReturnToPoolAfterDelay(GameObject prefab, GameObject go, float delay, int handOutCount)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		int count;
		if (go != null && _handOutCounts.TryGetValue(go.GetInstanceID(), out count) && count != handOutCount)
		{
			yield break;
		}
		PutObject(prefab, go);
	}

	/// <summary>
	/// Plays a pooled copy of the effect prefab at position and returns it to the pool after
	/// duration seconds; a negative duration uses the effect's own duration. Returns null when
	/// there is no prefab.
	/// </summary>
	public GameObject TryPlayPooledEffect(GameObject effectPrefab, Vector3 position, float duration = -1f)
	{
		if (effectPrefab == null)
		{
			return null;
		}

		GameObject effect = GetObject(effectPrefab, position);
		if (duration < 0f)
		{
			duration = TryGetEffectDuration(effect);
		}

		foreach (ParticleSystem ps in effect.GetComponentsInChildren<ParticleSystem>())
		{
			ps.Play();
		}

		ReturnToPoolAfterDelay(effectPrefab, effect, duration);
		return effect;
	}

	/// <summary>
	/// The time until the last particle of the effect is gone: the longest emission duration plus
	/// particle lifetime of its particle systems. Effects without particle systems use
	/// defaultDuration.
	/// </summary>
	public float TryGetEffectDuration(GameObject effect, float defaultDuration = 1f)
	{
		if (effect == null)
		{
			return defaultDuration;
		}

		ParticleSystem[] systems = effect.GetComponentsInChildren<ParticleSystem>(true);
		if (systems.Length == 0)
		{
			return defaultDuration;
		}

		float duration = 0f;
		foreach (ParticleSystem ps in systems)
		{
			duration = Mathf.Max(duration, ps.main.duration + GetMaxLifetime(ps));
		}
		return duration;
	}

	/// <summary>
	/// The longest time a particle of this system lives.
	/// </summary>
	public float GetMaxLifetime(ParticleSystem particleSystem)
	{
		if (particleSystem == null)
		{
			return 0f;
		}
		return particleSystem.main.startLifetime.constant;
	}

	/// <summary>
	/// A pooled floating text at position, shown for duration seconds and then returned to the
	/// pool.
	/// </summary>
	public GameObject GetBattleText(Vector3 position, string text, Color color, float duration, int fontSize, FontStyle fontStyle = FontStyle.Normal)
	{
		GameObject go = GetObject(battleTextPrefab, position);
		TextMesh textMesh = go.GetComponent<TextMesh>();
		textMesh.text = text;
		textMesh.color = color;
		textMesh.fontSize = fontSize;
		textMesh.fontStyle = fontStyle;

		ReturnToPoolAfterDelay(battleTextPrefab, go, duration);
		return go;
	}

	/// <summary>
	/// Pixel size of the square texture that shows a mesh of the given world size: the size in
	/// pixels rounded up to a power of two, e.g. 1.5 units at 100 pixels per unit gives 256.
	/// </summary>
	public int GetRenderTextureSize(float meshSize)
	{
		int pixels = Mathf.CeilToInt(meshSize * renderTexturePixelsPerUnit);
		int size = 1;
		while (size < pixels)
		{
			size *= 2;
		}
		return size;
	}

	public RenderTexture GetPortalRenderTexture(int size)
	{
		List<RenderTexture> pool;
		if (_renderTexturePools.TryGetValue(size, out pool) && pool.Count > 0)
		{
			RenderTexture pooled = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			return pooled;
		}
		return new RenderTexture(size, size, kRenderTextureDepth);
	}

	/// <summary>
	/// The size must be the one the texture was fetched with.
	/// </summary>
	public void PutPortalRenderTexture(RenderTexture renderTexture, int size)
	{
		List<RenderTexture> pool;
		if (!_renderTexturePools.TryGetValue(size, out pool))
		{
			pool = new List<RenderTexture>();
			_renderTexturePools.Add(size, pool);
		}
		if (!pool.Contains(renderTexture))
		{
			pool.Add(renderTexture);
		}
	}
}
