/*
 * Swings a short-lived melee hitbox, and each Fire advances a two-point portal cycle. The first
 * shot drops a pointA marker. The second spawns the PortalSet linking the stored point to the
 * current spot, adds a pointB marker and schedules ResetPortal after portalDuration. A third shot
 * clears everything and starts again with a new pointA.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroWeaponBartPortal : HeroWeapon {
	public GameObject PortalSet;
	public GameObject pointA;
	public GameObject pointB;
	public Vector3 offsetPos;
	protected GameObject melee;

	public float portalDuration = 5f;

	private List<GameObject> portals = new List<GameObject>();
	private bool portalActive;
	private bool halfActive;

	public override void Fire(float curCharge, bool sweetSpot)
	{
		controlHero.ExecuteAction();
		AddProjectileFireParticle(curCharge);

		string sfx = curCharge > fullChargeTime ? sfx_chargefire : sfx_fire;
		MusicManager.S.PlayShot(sfx, transform.position);

		// Each shot makes a new hitbox, which is removed after normalFireRate, or sooner by
		// FinishFire.
		melee = InstantiateAmmoPrefab();
		DestructibleWeapon des = melee.GetComponentInChildren<DestructibleWeapon>();
		des.SetChargeRate(curCharge / fullChargeTime, sweetSpot);
		HealTrigger ht = melee.GetComponentInChildren<HealTrigger>();
		if (ht!=null)
			ht.SetChargeRate(curCharge / fullChargeTime);
		else
			Debug.Log("Missing Heal Trigger");
		Destroy(melee, normalFireRate);
		CheckPushForce(curCharge);
		CreatePortal();
	}
	public void CreatePortal(){
		HeroBart bartHero = HeroManager.S.GetHero(HeroTypes.BART) as HeroBart;
		// The spawn point is offset on x by (int)direction from the weapon, at its height, with z
		// left at 0.
		offsetPos  = new Vector3(this.transform.position.x+(int)bartHero.direction, this.transform.position.y);
		if (!portalActive&&!halfActive){
			GameObject pointA_spawn = Instantiate(pointA, offsetPos, Quaternion.identity);
			portals.Add(pointA_spawn);
			halfActive=true;
		}else if (halfActive&&!portalActive){
			portalActive=true;
			// The set is placed at the first marker, portals[0], and its PortalB child is then
			// moved to the current spot.
			GameObject Spawned_B_Portal = Instantiate(PortalSet, portals[0].transform.position, Quaternion.identity);
			GameObject portalBspawn = Spawned_B_Portal.transform.Find("PortalB").gameObject;
			portalBspawn.transform.position = offsetPos;
			portals.Add(Spawned_B_Portal);

			GameObject pointB_spawn = Instantiate(pointB, offsetPos, Quaternion.identity);
			portals.Add(pointB_spawn);

			Invoke("ResetPortal",portalDuration);
		}else if (portalActive){
			ResetPortal();
			GameObject pointA_spawn = Instantiate(pointA, offsetPos, Quaternion.identity);
			portals.Add(pointA_spawn);
			halfActive=true;
		}
	}
	public void ResetPortal(){
		// Cancelling first stops a scheduled reset from later clearing a new cycle after an early
		// reset.
		CancelInvoke("ResetPortal");
		if (portals.Count != 0) {
			foreach(GameObject port in portals){
				Destroy(port);
			}
			portals.Clear();
		}
		portalActive = false;
		halfActive = false;
	}
	public override void FinishFire()
	{
		if (melee != null) {
			Destroy(melee);
		}
	}
}
