/*
 * Asset listing every shop. While playing, GetReference returns DataManager's instance; otherwise
 * it loads the Resources asset once and caches it. FindUnusedID sorts the list in place by ID and
 * returns the smallest free ID from 1 upward, along with the index where a shop with that ID would
 * keep the order.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopData : ScriptableObject
{
	public const string kDataPath = "Data/ShopData";

	public List<Shop> shops = new List<Shop>();



	private static ShopData _shopData = null;
	public static ShopData GetReference()
	{
		if(Application.isPlaying)
		{
			return DataManager.Instance.shopData;
		}
		else
		{
			if(_shopData == null)
			{
				_shopData = Resources.Load(kDataPath) as ShopData;
			}
			return _shopData;
		}
	}

	public void FindUnusedID(out int id, out int index)
	{
		id = 1;
		index = 0;

		shops.Sort(CompareByID);

		int shopCount = shops.Count;
		if(shopCount > 0)
		{
			int currShopId = shops[0].id;
			// If the lowest ID is above 1, ID 1 is free at index 0; an empty list gives the same
			// result.
			if(currShopId > id)
				return;
			int nextId = currShopId + 1;
			for(int i = 1; i < shopCount; i++)
			{
				currShopId = shops[i].id;
				// The first gap in the sorted IDs is chosen, so IDs 1,2,4 give id 3 at index 2,
				// while 1,2,3 give id 4 at index 3.
				if(currShopId > nextId)
				{
					id = nextId;
					index = i;
					return;
				}
				nextId = currShopId + 1;
			}
			id = nextId;
			index = shopCount;
		}
	}
	private int CompareByID(Shop a, Shop b)
	{
		return a.id.CompareTo(b.id);
	}
}
