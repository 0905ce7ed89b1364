/*
 * Spawns weighted-random drop prefabs from the pool, either when the linked Health loses hp or
 * when DropItemAt is called directly. Start precomputes cumulative weights with InitDropWeights,
 * ChooseRandomDrop picks an entry against them, and DropItemAt launches each copy with a random
 * velocity.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DropInfo
{
	public float dropWeight = 1f;
	public int count = 1;
	public GameObject dropPrefab;
	[System.NonSerialized]
	public float _cumulativeWeight; // 稀有度
}

public class DropItems : MonoBehaviour {
	public enum DropItemsType
	{
		OnDamageTaken = 0,
		OnDeathOnly = 1,
		Manual = 2,
	}

	public DropItemsType type;

	public List<DropInfo> drops;

	public Health health;
	public Vector2 bounceForceMin = new Vector2(-5f, 10f);
	public Vector2 bounceForceMax = new Vector2(5f, 15f);

	/// <summary>
	/// Sum of all drop weights; zero disables the component in Start.
	/// </summary>
	float _totalDropWeight = 0f;

	void Start()
	{
		_totalDropWeight = InitDropWeights(drops);
		if (_totalDropWeight == 0f)
		{
			enabled = false;
			return;
		}

		// Manual drops never subscribe to hp events, so only direct DropItemAt calls spawn them.
		if (type != DropItemsType.Manual)
		{
			if (health == null)
			{
				health = GetComponent<Health>();
				if (health == null)
				{
					Debug.LogError(this + ": is missing Health");
					return;
				}
			}

			health.hpDecreasedEvent += OnHpDecreased;
		}
	}

	/// <summary>
	/// Stores running totals: weights 1 and 3 give cumulative values 1 and 4, and 4 is returned.
	/// </summary>
	public static float InitDropWeights(List<DropInfo> drops) {
		float totalDropWeight = 0f;
		foreach (DropInfo drop in drops) {
			// 计算每个物品的提供值的累积值
			totalDropWeight += drop.dropWeight;
			drop._cumulativeWeight = totalDropWeight;
		}
		return totalDropWeight;
	}

	protected void OnHpDecreased (int hpDelta)
	{
		int damageTaken = Mathf.Abs (hpDelta); // hpDelta is < 0 when hp decreases

		int count = 0;
		// OnDeathOnly drops once, only on the hit that leaves hp at 0; OnDamageTaken drops once
		// per hp decrease, whatever its size.
		if (type == DropItemsType.OnDeathOnly)
		{
			if(damageTaken > 0 && health.currHP == 0)
			{
				count = 1;
			}
		}
		else if (type == DropItemsType.OnDamageTaken)
		{
			count = 1;
		}
		
		Vector3 spawnPos = health.transform.position;
		for (int i = 0; i < count; i++)
		{
			DropItemAt(spawnPos);
		}
	}

	public void DropItemAt(Vector3 spawnPos)
	{
		if (GameManager.S.IsLoadingLevel())
		{
			return;
		}

		DropInfo drop = ChooseRandomDrop(drops, _totalDropWeight);
		if (drop == null)
		{
			Debug.LogWarning (name + " null drop");
			return;
		}

		if (drop.dropPrefab == null || drop.count < 1)
		{
			return;
		}

		// The resource manager can veto a prefab; without a manager every prefab may drop.
		if (Singleton<ResourceManager>.Instance != null && !Singleton<ResourceManager>.Instance.IsDroppabledResource(drop.dropPrefab))
		{
			return;
		}
		Enemy enemy = gameObject.GetComponent<Enemy>();

		for (int i = 0; i < drop.count; i++)
		{
			GameObject newDrop = PoolManager.S.GetObject(drop.dropPrefab, spawnPos);
			// Each axis is drawn separately, by default x in -5..5 and y in 10..15.
			Vector2 lobForce = new Vector2(Random.Range(bounceForceMin.x, bounceForceMax.x), Random.Range(bounceForceMin.y, bounceForceMax.y));
			newDrop.GetComponent<Rigidbody2D>().velocity = lobForce;

			Resource resource = newDrop.GetComponent<Resource>();
			if(resource != null)
			{
				// Lets the pooled resource return to this prefab's pool when used.
				resource.SetPoolPrefab(drop.dropPrefab);
			}

			Enemy enemyComponent = newDrop.GetComponent<Enemy>();
			if (enemyComponent != null && enemy != null)
			{
				// A spawned enemy takes its direction and isSpawnedForTD flag from the enemy
				// dropping it.
				enemyComponent.SetDirection(enemy.direction);
                enemyComponent.SetIsSpawnedForTD(enemy.isSpawnedForTD);
			}
		}
	}

	public static DropInfo ChooseRandomDrop (List<DropInfo> drops, float totalDropWeight)
	{
		DropInfo chosenDrop = null;
		// With cumulative values 1 and 4, a pick below 1 selects the first entry (25%), otherwise
		// the second; Random.Range can return the maximum itself, in which case no entry matches
		// and null is returned.
		float randomPickedValue = Random.Range (0f, totalDropWeight);
		foreach (DropInfo drop in drops)
		{
			if (randomPickedValue < drop._cumulativeWeight)
			{
				chosenDrop = drop;
				break;
			}
		}
		return chosenDrop;
	}
}
