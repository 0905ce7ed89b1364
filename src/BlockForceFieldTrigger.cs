/*
 * Destroys enemy projectiles that enter this trigger and reports each one to the bound equipment
 * through Attack.
 */
using UnityEngine;

public class BlockForceFieldTrigger : MonoBehaviour {

	public GameObject bindEquipmentObject;
	public IEquipmentwithAbility bindEquipment;

	// Use this for initialization
	void Start ()
	{
		if (bindEquipmentObject != null)
		{
			// The interface is looked up from a GameObject reference because Unity cannot
			// serialize interface fields in the inspector.
			bindEquipment = bindEquipmentObject.GetComponent<IEquipmentwithAbility>();
		}
	}
	
	void OnTriggerEnter2D (Collider2D other) {
		GameObject otherObject = other.gameObject;
		
		if (otherObject.layer.Equals(LayerMask.NameToLayer("EnemyWeapon")) && otherObject.GetComponent<Projectile>() != null)
		{
			Destroy(otherObject);
			bindEquipment.Attack();
		}
	}
}
