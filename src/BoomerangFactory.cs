/*
 * Spawns a boomerang prefab chosen by type at a position and gives it its owner; the enum value
 * indexes types directly, so the array order must match the enum order.
 */
using UnityEngine;


public class BoomerangFactory : MonoBehaviour {

	public GameObject[]	types;

	//----------------------------------------------------------------------------------------------------------------------
	public GameObject	CreateBoomerang( ProjectileBoomerang.BoomerType boomerType, GameObject owner, Vector2 position )
	{
		GameObject boomerangPrefab = types[(int) boomerType];

		if (boomerangPrefab == null)
		{
			Debug.Log( "boomerang  does not exist" );
			return null;
		}
		GameObject spawnInstance = Instantiate( boomerangPrefab, position, Quaternion.identity );

		// Assumes the prefab carries a ProjectileBoomerang component.
		ProjectileBoomerang boomerang = spawnInstance.GetComponent<ProjectileBoomerang>();
		boomerang.SetWeaponOwner( owner );
		return  spawnInstance;
	}

}
