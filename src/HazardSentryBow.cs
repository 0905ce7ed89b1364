/*
 * Shoots a projectile along the sentry's rotation while targets are in view, then reloads on
 * timers. SeeTargetIn and SeeTargetOut maintain the target list. canfire lets only one shot be
 * queued at a time. The cycle runs: sighting, fire after 1 second, reload after reloadTime, check
 * targets 1 second later, then repeat if any remain.
 */
using UnityEngine;
using System.Collections.Generic;

public class HazardSentryBow : MonoBehaviour, IViewField
{
	public float maxRange = 20;
	public float reloadTime = 5;
	public bool canfire = true;

	public GameObject projectile;
	public List<GameObject> targets = new List<GameObject>();

	protected RaycastHit2D rayHit;

	public float bulletSpeed;
	public float bulletExistTime;

	protected float fireAngle;
	public SpriteRenderer sentrySprite;
	
	public bool isRotating;

	public Animator anim;

	void Start()
	{
		if(isRotating)
			sentrySprite.enabled = false;
	}
	
	private void Fire()
	{
		anim.SetTrigger("Fire");
		GameObject go = Instantiate(projectile, transform.position, Quaternion.identity);

		fireAngle = transform.eulerAngles.z;

		Projectile bullet = go.GetComponent<Projectile>();

		// RIGHT combined with the z angle, so rotating the sentry aims the bolt.
		bullet.SetBullet(Directions.RIGHT, fireAngle, bulletSpeed);
		bullet.SetExistTime(bulletExistTime);

		Invoke("FinishReload", reloadTime);
	}

	private void FinishReload()
	{
		Invoke("CheckTargets", 1);

		anim.SetTrigger("Load");
	}

	private void CheckTargets()
	{
		canfire = true;

		if(targets.Count != 0)
		{
			anim.SetTrigger("SeeTarget");

			Invoke("Fire", 1f);

			// Cleared again so that sightings during the queued shot do not schedule a second one.
			canfire = false;
		}
	}

	public void SeeTargetIn(int viewField, GameObject target)
	{
		if(!targets.Contains(target))
		{
			targets.Add(target);

			if(canfire)
			{
				anim.SetTrigger("SeeTarget");

				Invoke("Fire", 1f);

				canfire = false;
			}
		}
	}
	
	public void SeeTargetOut(int viewField, GameObject target)
	{
		// Removing a target does not cancel a shot that is already queued.
		targets.Remove(target);
	}
}
