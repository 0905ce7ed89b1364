/*
 * Carries a plant prefab on top of the block. The plant is created in Start as a kinematic child
 * with spawning held back. Once the block is built, SetBlock starts the plant spawning. The
 * equipment setting switch replaces the plant with the next prefab in plants, wrapping around.
 */
using UnityEngine;

public class BlockResource : Block, IEquipmentSetting {

	protected GameObject buildPlant;
	protected ResourceFlower plantScript;

	public GameObject[] plants;
	protected int selectNumber = 0;
	public Collider2D toppartCollider;

	protected override void Start ()
	{
		base.Start ();
		// Placed half a unit above the block; kinematic so it rides along as a child, and
		// isSpawnAtStart is cleared so spawning waits for SetBlock.
		buildPlant = Instantiate(plants[selectNumber], transform.position + new Vector3(0, 0.5f, 0), Quaternion.identity) as GameObject;
		buildPlant.transform.parent = transform;
		buildPlant.GetComponent<Rigidbody2D>().isKinematic = true;
		plantScript = buildPlant.GetComponent<ResourceFlower>();
        plantScript.isSpawnAtStart = false;
	}

	public override void SetBlock()
	{
		base.SetBlock();
		toppartCollider.enabled = true;
        plantScript.StartSpawn();
	}

	public void EquipmaneSwitchSetting()
	{
		SwitchPlant();
	}

	public void SwitchPlant()
	{
		if (buildPlant != null)
		{
			Destroy(buildPlant);
			// The index wraps around; with 3 prefabs, index 2 goes back to 0. It moves on only
			// when a plant already exists.
			selectNumber++;
			if (selectNumber == plants.Length)
			{
				selectNumber = 0;
			}
		}

		buildPlant = Instantiate(plants[selectNumber], transform.position + new Vector3(0, 0.5f, 0), Quaternion.identity) as GameObject;
		buildPlant.transform.parent = transform;
		buildPlant.GetComponent<Rigidbody2D>().isKinematic = true;
		plantScript = buildPlant.GetComponent<ResourceFlower>();
        plantScript.isSpawnAtStart = false;

    }
}
